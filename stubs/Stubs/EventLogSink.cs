// Stand-in for Serilog.Sinks.EventLog (not served here): WriteTo.EventLog writes each event through
// System.Diagnostics.EventLog, creating the source first when asked to.
using System.Diagnostics;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LoggerConfigurationEventLogExtensions
    {
        public static LoggerConfiguration EventLog(this LoggerSinkConfiguration loggerConfiguration, string source,
            bool manageEventSource = false)
        {
            if (manageEventSource && !System.Diagnostics.EventLog.SourceExists(source))
            {
                System.Diagnostics.EventLog.CreateEventSource(source, "Application");
            }

            return loggerConfiguration.Sink(new EventLogSink(source));
        }

        private class EventLogSink : ILogEventSink
        {
            private readonly string source;

            public EventLogSink(string source)
            {
                this.source = source;
            }

            public void Emit(LogEvent logEvent)
            {
                var type = logEvent.Level >= LogEventLevel.Error ? EventLogEntryType.Error
                    : logEvent.Level == LogEventLevel.Warning ? EventLogEntryType.Warning
                    : EventLogEntryType.Information;
                // Unlike the Serilog sink, this stub neither truncates long messages nor derives
                // an event id from the template, so every entry gets id 0.
                System.Diagnostics.EventLog.WriteEntry(source, logEvent.RenderMessage() +
                    (logEvent.Exception == null ? string.Empty : "\n" + logEvent.Exception), type);
            }
        }
    }
}
