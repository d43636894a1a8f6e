namespace Norvevik.Antivirus.Installer1.CustomActions.Helpers;

using System;
using System.IO;

internal static class PathHelper
{
    /// <summary>
    /// The app's install folder under the 64-bit Program Files (this process's Program Files when the
    /// variable is unset).
    /// </summary>
    public static string GetInstaller2InstallFolder()
    {
        var programFiles = Environment.GetEnvironmentVariable(Constants.X64BitEnvironmentVariable);
        if (string.IsNullOrEmpty(programFiles))
        {
            programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }

        return Path.Combine(programFiles, Constants.Installer2InstallDirName);
    }
}
