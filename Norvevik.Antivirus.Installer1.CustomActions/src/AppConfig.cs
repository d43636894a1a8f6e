/*
 * Reads the API base path and registry path from appSettings on every property access; a missing
 * key yields null.
 */
using System.Configuration;

namespace Norvevik.Antivirus.Installer1.CustomActions;

internal class AppConfig
{
    private const string ApiBasePathConfigKey = "ApiBasePath";
    private const string RegistryPathConfigKey = "RegistryPath";
    
    internal string ApiBasePath => ConfigurationManager.AppSettings[ApiBasePathConfigKey];
    internal string RegistryPath => ConfigurationManager.AppSettings[RegistryPathConfigKey];
}
