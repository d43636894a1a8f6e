namespace Norvevik.Antivirus.Installer1.CustomActions;

internal class Constants
{
    /// <summary>
    /// Package name of the main application, installed after the older component is removed.
    /// </summary>
    internal const string Installer2PackageName = "GlobalDefender";
    internal const string WixLogPrefix = "CUSTOM ACTION";

    internal const string SilentModeRegistryValueName = "SilentMode";
    
    /// <summary>
    /// Environment variable giving the 64-bit Program Files path, for use when the process itself
    /// may be 32-bit.
    /// </summary>
    internal const string X64BitEnvironmentVariable = "ProgramW6432";
    
    internal const string Installer2InstallDirName = "Global Defender Components\\Global Defender Security Center";
}
