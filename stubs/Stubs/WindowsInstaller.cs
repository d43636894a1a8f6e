// Stand-in for WixToolset.Dtf.WindowsInstaller (Windows Installer is the host; not served here): only
// what the custom action calls. The session's creator (the installer host example or a test) gives it
// the CustomActionData text, receives its log lines and answers each message; it answers nothing itself.
using System;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        UserExit,
        Failure
    }

    public enum InstallMessage
    {
        ActionData,
        Progress
    }

    public enum MessageResult
    {
        None,
        OK,
        Cancel
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    /// <summary>
    /// A message's fields, numbered from 1.
    /// </summary>
    public class Record
    {
        private readonly object[] fields;

        public Record(params object[] fields)
        {
            this.fields = fields;
        }

        public object this[int field] => field >= 1 && field <= fields.Length ? fields[field - 1] : null;
    }

    /// <summary>
    /// The deferred action's data, <c>KEY=value;KEY2=value2</c>, as key/value pairs.
    /// </summary>
    public class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData(string data)
        {
            foreach (var pair in (data ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                this[separator < 0 ? pair : pair.Substring(0, separator)] =
                    separator < 0 ? string.Empty : pair.Substring(separator + 1);
            }
        }
    }

    public class Session
    {
        private readonly Action<string> log;
        private readonly Func<InstallMessage, Record, MessageResult> message;

        public Session(string customActionData, Action<string> log, Func<InstallMessage, Record, MessageResult> message)
        {
            CustomActionData = new CustomActionData(customActionData);
            this.log = log;
            this.message = message;
        }

        public CustomActionData CustomActionData { get; }

        public void Log(string msg) => log(msg);

        public MessageResult Message(InstallMessage messageType, Record record) => message(messageType, record);
    }
}
