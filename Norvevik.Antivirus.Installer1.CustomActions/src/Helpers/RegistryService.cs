/*
 * Reads, writes and deletes named values under one HKLM key taken from AppConfig.RegistryPath.
 * Every call opens the 64-bit registry view, so a 32-bit process reaches the same key as a 64-bit
 * one. Each method opens and disposes its own keys, so no handle is kept between calls.
 */
namespace Norvevik.Antivirus.Installer1.CustomActions.Helpers;

using Microsoft.Extensions.Logging;
using Microsoft.Win32;

/// <summary>
/// Values under HKLM\<see cref="AppConfig.RegistryPath"/>, in the 64-bit view.
/// </summary>
internal class RegistryService
{
    private readonly ILogger<RegistryService> logger;
    private readonly AppConfig appConfig;

    public RegistryService(ILogger<RegistryService> logger, AppConfig appConfig)
    {
        this.logger = logger;
        this.appConfig = appConfig;
    }

    public string ReadValue(string name)
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        // Opened read-only. This gives null when the key does not exist, so ReadValue then returns
        // null.
        using var key = baseKey.OpenSubKey(appConfig.RegistryPath);
        // Non-string values come back as text, e.g. a DWORD 1 as "1".
        return key?.GetValue(name)?.ToString();
    }

    public void WriteValue(string name, string value)
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        // Creates any missing part of the path and opens the key writable.
        using var key = baseKey.CreateSubKey(appConfig.RegistryPath);
        key.SetValue(name, value);
        logger.LogInformation("Registry value is written: " + name);
    }

    /// <summary>
    /// Quiet when the value or its key is absent.
    /// </summary>
    public void DeleteValue(string name)
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        // The true argument opens the key writable, which DeleteValue needs. Passing false below
        // means an absent value does not throw.
        using var key = baseKey.OpenSubKey(appConfig.RegistryPath, true);
        key?.DeleteValue(name, false);
    }
}
