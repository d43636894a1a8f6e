using System;
using System.Threading;
using Newtonsoft.Json;
using Norvevik.Antivirus.Installer1.CustomActions.Models;
using WixToolset.Dtf.WindowsInstaller;

namespace Norvevik.Antivirus.Installer1.Example;

/// <summary>
/// Plays Windows Installer's part: runs the custom action with the CustomActionData given as the
/// argument (e.g. "INSTALL=1;SILENT=1"), prints its log lines and steps, and answers Cancel once Ctrl+C
/// was pressed. It also plays the launched app, whose success signal cannot cross processes here.
/// </summary>
internal static class Program
{
    private const string InstallSuccessEventName = "Global\\GlobalDefenderSdkInstallSuccess";

    private static int Main(string[] args)
    {
        var cancelled = false;
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            cancelled = true;
        };

        var session = new Session(args.Length > 0 ? args[0] : string.Empty, Console.WriteLine, (type, record) =>
        {
            if (type == InstallMessage.ActionData)
            {
                var info = JsonConvert.DeserializeObject<SessionActionInfo>((string)record[1]);
                Console.WriteLine("STEP " + info.Action + (info.Percentage.HasValue ? " " + info.Percentage + "%" : string.Empty));
            }

            return cancelled ? MessageResult.Cancel : MessageResult.OK;
        });

        using var done = new ManualResetEvent(false);
        var launchedApp = new Thread(() =>
        {
            using var installSuccess = new EventWaitHandle(false, EventResetMode.ManualReset, InstallSuccessEventName);
            while (!done.WaitOne(200))
            {
                installSuccess.Set();
            }
        });
        launchedApp.Start();

        var result = CustomActions.CustomActions.InstallMainApp(session);
        done.Set();
        launchedApp.Join();
        Console.WriteLine("RESULT " + result);
        return result == ActionResult.Success ? 0 : 1;
    }
}
