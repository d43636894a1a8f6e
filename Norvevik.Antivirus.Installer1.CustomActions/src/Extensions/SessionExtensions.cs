namespace Norvevik.Antivirus.Installer1.CustomActions.Extensions;

using Enums;
using Models;
using Newtonsoft.Json;
using WixToolset.Dtf.WindowsInstaller;

internal static class SessionExtensions
{
    /// <summary>
    /// Tells the installer the current step, and its progress when known, as the JSON of a
    /// <see cref="SessionActionInfo"/> in an ActionData message.
    /// </summary>
    public static void SendActionData(this Session session, InstallerActionType action, int? percentage = null)
    {
        var info = new SessionActionInfo { Action = action, Percentage = percentage };
        session.Message(InstallMessage.ActionData, new Record(JsonConvert.SerializeObject(info)));
    }

    /// <summary>
    /// A deferred custom action learns of a cancel only from the answer to a message: this sends a
    /// progress message that moves the bar by nothing and tells whether the installer answered Cancel.
    /// </summary>
    public static bool IsInstallationCancelled(this Session session)
    {
        return session.Message(InstallMessage.Progress, new Record(2, 0)) == MessageResult.Cancel;
    }
}
