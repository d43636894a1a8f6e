namespace Norvevik.Antivirus.Installer1.CustomActions.Enums;

/// <summary>
/// Installer step reported to the installer in ActionData messages.
/// </summary>
public enum InstallerActionType
{
    Preparing,
    Downloading,
    Installing,
    Starting,
    Uninstalling
}
