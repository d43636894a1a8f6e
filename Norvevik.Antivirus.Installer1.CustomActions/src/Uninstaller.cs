/*
 * Removes the product during a Windows Installer custom action. It uninstalls an
 * endpoint-protection SDK found through a registry uninstall entry, sends an uninstalled event
 * with the customer id, stops and deletes a driver (.sys) file inside the second installer's
 * packaged app, removes that package, and then deletes its install folder and that folder's
 * parent. UninstallAsync runs these steps in order and turns failures into an ActionResult. Only
 * an SDK failure or an uncaught exception yields Failure. Errors from the event, driver, package
 * and folder steps are logged and skipped. The helper methods return Option values or log and
 * swallow exceptions rather than throwing.
 */
namespace Norvevik.Antivirus.Installer1.CustomActions;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Xml.Linq;
using Norvevik.Antivirus.ApiClient;
using Norvevik.Antivirus.Installer1.CustomActions.Enums;
using Norvevik.Antivirus.Installer1.CustomActions.Extensions;
using Norvevik.Antivirus.Installer1.CustomActions.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Optional;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using WixToolset.Dtf.WindowsInstaller;

internal class Uninstaller
{
    /// <summary>
    /// Uninstall entry read by GetSdkDirectory; its InstallLocation value gives the folder holding
    /// endpointprotection.exe.
    /// </summary>
    private const string EppInstallerRegistryKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{68E1CCB4-4965-4713-BDEB-77F6D6C9BF9D}_is1";
    /// <summary>
    /// Driver services are matched by this prefix followed by the package executable name, with its
    /// dots turned into underscores.
    /// </summary>
    private const string DriverFilePrefix = "R0";
    private const string DriverFileExtension = ".sys";
    private const string ManifestFileName = "AppxManifest.xml";
    private const string ManifestDescendantApplication = "Application";
    private const string ManifestDescendantExecutable = "Executable";
    /// <summary>
    /// Upper bound in seconds for waiting on RemovePackageAsync; once it passes, removal is treated
    /// as done.
    /// </summary>
    private const int RemovePackageTimeoutSec = 30;
    /// <summary>
    /// Number of delete passes over locked files. With RemoveCooldownMs between passes, at most
    /// four waits (20 seconds in total) happen before giving up.
    /// </summary>
    private const int MaxRemoveAttempts = 5;
    private const int RemoveCooldownMs = 5000;

    private readonly Session session;
    private readonly IAntivirusApiClient antivirusApiClient;
    private readonly ILogger<Uninstaller> logger;
    private readonly CustomerIdGenerator generator;
    private readonly RegistryService registryService;
    /// <summary>
    /// Wait limit for stopping the driver; if it is exceeded, WaitForStatus throws and the .sys
    /// file is left in place.
    /// </summary>
    private readonly TimeSpan libreDriverStopTimeout = TimeSpan.FromSeconds(5);
    private readonly PackageManager packageManager = new PackageManager();

    public Uninstaller(Session session, IAntivirusApiClient antivirusApiClient, ILogger<Uninstaller> logger, CustomerIdGenerator generator, RegistryService registryService)
    {
        this.session = session;
        this.antivirusApiClient = antivirusApiClient;
        this.logger = logger;
        this.generator = generator;
        this.registryService = registryService;
    }

    /// <summary>
    /// isRollback skips the user-cancel check, so a rollback always runs through. Returns UserExit
    /// on cancel and Failure when the SDK uninstall fails or anything throws. Otherwise it returns
    /// Success, even if package or folder removal partly failed.
    /// </summary>
    public async Task<ActionResult> UninstallAsync(bool isRollback = false)
    {
        var result = true;
        try
        {
            session.SendActionData(InstallerActionType.Uninstalling, null);
            if (!isRollback && session.IsInstallationCancelled())
            {
                logger.LogInformation("Uninstalling is cancelled by user");
                return ActionResult.UserExit;
            }

            logger?.LogInformation("Uninstallation is started");

            // The id is read before DeleteCustomerId so that it can still be sent with the
            // uninstalled event below.
            var deviceId = generator.GetOrCreateCustomerId();
            registryService.DeleteValue(Constants.SilentModeRegistryValueName);
            generator.DeleteCustomerId();

            // MatchNone runs only in the None case, turning an SDK error into a Failure result
            // before the event is sent or any package or folder is touched.
            UninstallEppSdk().MatchNone(error =>
            {
                result = false;
                logger.LogError(error, "Error during SDK uninstallation");
            });
            if (!result)
            {
                return ActionResult.Failure;
            }

            // Send failures are caught and logged inside, so they do not change the result.
            await SendUninstalledEventAsync(deviceId);

            var installedPackages = packageManager.FindPackagesForUser(string.Empty);
            var package = installedPackages.FirstOrDefault(p => p.Id.Name == Constants.Installer2PackageName);
            if (package != null)
            {
                // Driver removal reads the package's installed location and its manifest, so it
                // has to run before the package itself is removed.
                RemoveSysLibreDriver(package);
                var removal = await UninstallInstaller2Package(package.Id.FullName);
                // A timeout yields Some, so only an error text reported by the deployment is
                // logged here.
                removal.MatchNone(error => logger.LogError(error));
            }
            else
            {
                logger?.LogError("No Package was found for GlobalDefender");
            }

            // The install folder is cleared first, then its parent is deleted recursively. The
            // parent step is skipped when that directory does not exist.
            var installer2ExternalPath = PathHelper.GetInstaller2InstallFolder();
            await DeleteInstallDirectoryAsync(installer2ExternalPath);
            DeleteDirectory(Path.GetDirectoryName(installer2ExternalPath));
        }
        catch (Exception ex)
        {
            result = false;
            logger?.LogError(ex, "Error during uninstallation");
        }

        return result ? ActionResult.Success : ActionResult.Failure;
    }

    private async Task SendUninstalledEventAsync(string deviceId)
    {
        try
        {
            await antivirusApiClient.SendUninstalledEventAsync(deviceId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Failed to send Uninstalled event during uninstallation");
        }
    }

    /// <summary>
    /// Finds the driver file named after the package executable and deletes it. For example,
    /// Executable "Foo.Bar.exe" gives the file Foo.Bar.sys in the package folder and a device
    /// service name containing R0Foo_Bar. A running service is stopped before the file is deleted.
    /// Any failure, including a stop timeout, is logged and leaves the file in place.
    /// </summary>
    private void RemoveSysLibreDriver(Package package)
    {
        try
        {
            var packagePath = package.InstalledLocation.Path;
            var exeName = GetPackageExeName(packagePath);
            var driverFileName = exeName + DriverFileExtension;
            var driverFilePath = Path.Combine(packagePath, driverFileName);
            if (!File.Exists(driverFilePath))
            {
                logger?.LogInformation("Libre driver file not found. Path: " + driverFilePath);
                return;
            }

            var driverNamePart = DriverFilePrefix + exeName.Replace(".", "_");
            var driver = ServiceController.GetDevices().FirstOrDefault(s => s.ServiceName.Contains(driverNamePart));
            if (driver != null && driver.Status != ServiceControllerStatus.Stopped)
            {
                logger?.LogInformation("Attempt to stop Libre driver");
                driver.Stop();
                driver.WaitForStatus(ServiceControllerStatus.Stopped, libreDriverStopTimeout);
                logger?.LogInformation("Libre driver is stopped");
            }

            if (File.Exists(driverFilePath))
            {
                File.Delete(driverFilePath);
                logger?.LogInformation("Libre driver file is removed");
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Failed to remove Libre driver .sys file");
        }
    }

    /// <summary>
    /// Races RemovePackageAsync against a 30-second delay. On timeout it returns Some(null) without
    /// cancelling the removal, which keeps running. Otherwise a non-empty ErrorText becomes None
    /// carrying the extended error code and the text.
    /// </summary>
    private async Task<Option<DeploymentResult, string>> UninstallInstaller2Package(string packageName)
    {
        var deploymentTask = Task.Run(async () => await packageManager.RemovePackageAsync(packageName));
        var timeoutTask = Task.Delay(TimeSpan.FromSeconds(RemovePackageTimeoutSec));
        var completedTask = await Task.WhenAny(deploymentTask, timeoutTask);

        if (completedTask == timeoutTask)
        {
            logger?.LogWarning($"Package removal timed out after {RemovePackageTimeoutSec} seconds. Proceeding as if successful.");
            return Option.Some<DeploymentResult, string>(null);
        }

        var result = await deploymentTask;
        logger?.LogInformation("Package " + packageName + " removal completed.");
        return string.IsNullOrEmpty(result.ErrorText)
            ? Option.Some<DeploymentResult, string>(result)
            : Option.None<DeploymentResult, string>($"{result.ExtendedErrorCode} {result.ErrorText}");
    }

    /// <summary>
    /// Runs "endpointprotection.exe uninstallSdk" from the folder given by the registry. Success is
    /// judged by non-empty standard output, not by the exit code. A missing folder, including no
    /// path in the registry, counts as already uninstalled. Exceptions from starting or reading the
    /// process become None.
    /// </summary>
    public Option<bool, Exception> UninstallEppSdk()
    {
        var sdkDirectory = GetSdkDirectory();
        if (!Directory.Exists(sdkDirectory))
        {
            logger?.LogInformation("SDK already uninstalled");
            return Option.Some<bool, Exception>(true);
        }

        logger?.LogInformation("Uninstalling SDK");
        var startInfo = new ProcessStartInfo
        {
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = Path.Combine(sdkDirectory, "endpointprotection.exe"),
            Arguments = "uninstallSdk",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
            Verb = "runas"
        };

        try
        {
            using var process = Process.Start(startInfo);
            // Output is read to the end before WaitForExit so that a full redirected pipe cannot
            // block the child process while this side waits for it.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            logger?.LogInformation("SDK uninstall output: " + output);

            if (string.IsNullOrEmpty(output))
            {
                var error = new InvalidOperationException("SDK uninstall returned no output — SDK was not deleted");
                logger?.LogError(error.Message);
                return Option.None<bool, Exception>(error);
            }

            return Option.Some<bool, Exception>(true);
        }
        catch (Exception ex)
        {
            logger?.LogError("Error while uninstalling SDK. Message: " + ex.Message);
            return Option.None<bool, Exception>(ex);
        }
    }

    /// <summary>
    /// Reads the 64-bit registry view so that the same uninstall key is found from a 32-bit or a
    /// 64-bit process. Returns an empty string when the key is absent. An empty or whitespace value
    /// is logged as an error and returned unchanged.
    /// </summary>
    public string GetSdkDirectory()
    {
        using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (var uninstallKey = baseKey.OpenSubKey(EppInstallerRegistryKey))
        {
            if (uninstallKey == null)
            {
                logger.LogInformation("SDK registry key not found");
                return string.Empty;
            }

            var installLocation = uninstallKey.GetValue("InstallLocation")?.ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(installLocation))
            {
                logger.LogError("InstallLocation value is empty or missing");
            }
            else
            {
                logger.LogInformation("Found previous SDK installation path: " + installLocation);
            }

            return installLocation;
        }
    }

    /// <summary>
    /// Takes the first element named Application anywhere in AppxManifest.xml, matched by local
    /// name so that the manifest namespace is ignored. Returns its Executable attribute without
    /// directory or extension; for example, "App\Foo.exe" gives "Foo". Returns null when the
    /// manifest, the element or the attribute is missing.
    /// </summary>
    private string GetPackageExeName(string packageLocation)
    {
        var manifestPath = Path.Combine(packageLocation, ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            return null;
        }

        using (var stream = File.OpenRead(manifestPath))
        {
            var manifest = XDocument.Load(stream);
            var application = manifest.Descendants().FirstOrDefault(x => x.Name.LocalName == ManifestDescendantApplication);
            if (application == null)
            {
                logger.LogError("Application info not found to get Executable file name");
                return null;
            }

            var executable = application.Attribute(ManifestDescendantExecutable)?.Value;
            if (string.IsNullOrEmpty(executable))
            {
                logger.LogError("Executable file name not found");
                return null;
            }

            logger.LogTrace("Executable file name is " + executable);
            return Path.GetFileNameWithoutExtension(executable);
        }
    }

    /// <summary>
    /// Collects every file in the tree up front, deletes them with retries, and removes the
    /// directory only when none are left. A missing path, an unreadable tree or any file that stays
    /// locked leaves the directory in place.
    /// </summary>
    private async Task DeleteInstallDirectoryAsync(string installPath)
    {
        if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
        {
            return;
        }

        List<string> filesToDelete;
        try
        {
            filesToDelete = Directory.GetFiles(installPath, "*", SearchOption.AllDirectories).ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to read files from directory: " + installPath);
            return;
        }

        var remainingFiles = await DeleteFilesWithRetryAsync(filesToDelete, installPath);
        if (remainingFiles.Count > 0)
        {
            logger.LogError($"Failed to delete {remainingFiles.Count} files in '{installPath}'. Directory removal aborted.");
            return;
        }

        DeleteDirectory(installPath);
    }

    /// <summary>
    /// Each pass retries only the files that failed in the previous pass; for example, with 10
    /// files of which 3 are locked, the next pass tries just those 3. The loop stops early once a
    /// pass deletes everything. Returns the files still undeleted after the last pass, which is an
    /// empty list on success.
    /// </summary>
    private async Task<List<string>> DeleteFilesWithRetryAsync(List<string> files, string installPath)
    {
        var currentFiles = files;
        for (var attempt = 1; attempt <= MaxRemoveAttempts; attempt++)
        {
            var failedFiles = new List<string>();
            foreach (var file in currentFiles)
            {
                try
                {
                    // Attributes are cleared first because File.Delete throws on read-only files.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch
                {
                    failedFiles.Add(file);
                }
            }

            currentFiles = failedFiles;
            if (currentFiles.Count == 0)
            {
                break;
            }

            // There is no wait after the final pass, since nothing is retried after it.
            if (attempt < MaxRemoveAttempts)
            {
                logger.LogWarning($"Attempt {attempt}: {currentFiles.Count} files locked in '{installPath}'. Retrying in {RemoveCooldownMs / 1000} seconds...");
                await Task.Delay(RemoveCooldownMs);
            }
        }

        return currentFiles;
    }

    /// <summary>
    /// Recursive delete whose errors are logged rather than thrown, so callers continue with their
    /// remaining steps.
    /// </summary>
    private void DeleteDirectory(string installPath)
    {
        if (!Directory.Exists(installPath))
        {
            return;
        }

        try
        {
            Directory.Delete(installPath, true);
            logger.LogInformation("Install directory completely removed: " + installPath);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to remove the directory: " + installPath);
        }
    }
}
