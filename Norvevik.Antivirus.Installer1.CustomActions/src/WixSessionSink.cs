/*
 * Serilog sink that writes each rendered event into the Windows Installer session log, prefixed
 * with CUSTOM ACTION and a local millisecond timestamp, with any exception text appended.
 */
namespace Norvevik.Antivirus.Installer1.CustomActions;

using System;
using Serilog.Core;
using Serilog.Events;
using WixToolset.Dtf.WindowsInstaller;

public class WixSessionSink : ILogEventSink
{
    private readonly Session _session;
    private readonly IFormatProvider _formatProvider;

    public WixSessionSink(Session session, IFormatProvider formatProvider = null)
    {
        _session = session;
        _formatProvider = formatProvider;
    }

    public void Emit(LogEvent logEvent)
    {
        var message = logEvent.RenderMessage(_formatProvider);
        // A null exception interpolates as empty text, leaving only a trailing space.
        _session.Log($"CUSTOM ACTION {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message} {logEvent.Exception}");
    }
}
