/*
 * Downloads an app package through the API client, extracts it into an install folder, registers
 * it as a sparse package whose external location is that folder, launches the registered app, and
 * then waits on two named global events for the app to report success or error. Each stage reports
 * progress through the MSI session and checks for user cancellation. During the download, the
 * progress handler cancels a shared token source when the user cancels. An Option pipeline carries
 * either the downloaded path or an ActionResult through install and launch, and a failure value
 * skips every later stage.
 */
using Norvevik.Antivirus.ApiClient;
using Norvevik.Antivirus.Installer1.CustomActions.Enums;
using Norvevik.Antivirus.Installer1.CustomActions.Extensions;
using Norvevik.Antivirus.Installer1.CustomActions.Helpers;
using Microsoft.Extensions.Logging;
using Optional;
using Optional.Async.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using WixToolset.Dtf.WindowsInstaller;

namespace Norvevik.Antivirus.Installer1.CustomActions;

internal class Installer
{
    /// <summary>
    /// Manual-reset event names in the Global namespace. Success is placed at index 0 and error at
    /// index 1 of the array passed to WaitAny.
    /// </summary>
    private const string InstallSuccessEventName = "Global\\GlobalDefenderSdkInstallSuccess";
    private const string InstallErrorEventName = "Global\\GlobalDefenderSdkInstallError";
    /// <summary>
    /// Artifact type passed to DownloadInstaller.
    /// </summary>
    private const string InstallArtifactType = "app";
    /// <summary>
    /// In minutes. WaitForSdkInstalled converts it to a TimeSpan, and a timeout counts as failure.
    /// </summary>
    private const int WaitTimeoutMin = 10;

    private readonly Session session;
    private readonly IAntivirusApiClient client;
    private readonly ILogger<Installer> logger;
    private readonly CustomerIdGenerator generator;
    private readonly RegistryService registryService;
    /// <summary>
    /// Set at the start of InstallAsync and read by both launch paths to decide whether to pass
    /// --silent.
    /// </summary>
    private bool _isSilent;
    /// <summary>
    /// Shared between InstallAsync, which passes its token to the download, and the progress
    /// handler, which cancels it.
    /// </summary>
    private readonly CancellationTokenSource downloadCancellationTokenSource;

    /// <summary>
    /// Used only for the package lookup in LaunchInstaller2. RegisterSparsePackageAsync creates its
    /// own instance.
    /// </summary>
    private static readonly PackageManager PackageManager = new();

    public Installer(Session session, IAntivirusApiClient client,
        ILogger<Installer> logger, CustomerIdGenerator generator, RegistryService registryService)
    {
        this.session = session;
        this.client = client;
        this.logger = logger;
        this.generator = generator;
        this.registryService = registryService;

        downloadCancellationTokenSource = new CancellationTokenSource();

        // Progress events are the only path by which a user cancellation reaches an in-flight
        // download.
        client.InstallerDownloadProgress += OnInstallerDownloadProgress;
    }

    /// <summary>
    /// Forwards the percentage to the session and cancels the download token if the user has
    /// cancelled. InstallAsync maps the resulting OperationCanceledException to UserExit.
    /// </summary>
    private void OnInstallerDownloadProgress(object sender, ApiClient.EventArgs.DownloadProgressEventArgs e)
    {
        session.SendActionData(InstallerActionType.Downloading, e.ProgressPercentage);
        if (session.IsInstallationCancelled())
        {
            session.Log("CUSTOM ACTION Downloading is cancelled by user");
            downloadCancellationTokenSource.Cancel();
        }
    }

    /// <summary>
    /// Returns UserExit on cancellation and Failure when the download yields no path or install
    /// fails. Otherwise it returns the launch result, or, when launch succeeds, the result of
    /// waiting for the app's signal.
    /// </summary>
    public async Task<ActionResult> InstallAsync(string partnerId, bool isSilent, bool isStableChannel)
    {
        _isSilent = isSilent;
        logger.LogInformation("Starting Global Defender download");

        // Deleting first means a value left by an earlier silent run does not carry over into a
        // non-silent run.
        registryService.DeleteValue(Constants.SilentModeRegistryValueName);
        if (isSilent)
            registryService.WriteValue(Constants.SilentModeRegistryValueName, "1");

        var deviceId = generator.GetOrCreateCustomerId();

        // Zero is reported before the cancellation check so the UI enters the download stage even
        // if the user cancels at once.
        session.SendActionData(InstallerActionType.Downloading, 0);
        if (session.IsInstallationCancelled())
        {
            session.Log("CUSTOM ACTION Downloading start is cancelled by user");
            return ActionResult.UserExit;
        }

        Option<string> localAppLocation;
        try
        {
            localAppLocation = await client.DownloadInstaller(deviceId, isStableChannel, InstallArtifactType,
                downloadCancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            logger.LogInformation("Download operation canceled");
            return ActionResult.UserExit;
        }

        // No early return here. A missing path is turned into Failure by WithException in the
        // pipeline below.
        var loadLogMessage = localAppLocation.HasValue ? "Package is loaded" : "Failed to load Package";
        logger.LogInformation(loadLogMessage);

        // Both events are named and created in the "Global\" namespace, so the launched app can
        // open them from another session. Whichever side runs first creates them, and the other
        // side opens the existing ones. They stay open until the install ends.
        using var successSignal = new EventWaitHandle(false, EventResetMode.ManualReset, InstallSuccessEventName,
            out var _);
        using var errorSignal = new EventWaitHandle(false, EventResetMode.ManualReset, InstallErrorEventName, out var _);
        // These events are manual-reset, so a signal left over from an earlier run would stay set.
        // Clearing them before the app is launched means only a signal from this launch is counted.
        successSignal.Reset();
        errorSignal.Reset();

        // Trace: a None path becomes Failure. Some(path) goes to InstallInstaller2Package, which
        // may yield None carrying UserExit or Failure. Some goes to LaunchInstaller2, and a
        // Success launch then waits for the events, while any other result is returned as is.
        return await localAppLocation
            .WithException(ActionResult.Failure)
            .FlatMapAsync(InstallInstaller2Package)
            .MapAsync(LaunchInstaller2)
            .MatchAsync(
                async (ActionResult launchResult) => launchResult == ActionResult.Success
                    ? await WaitForSdkInstalled(successSignal, errorSignal).ConfigureAwait(false)
                    : launchResult,
                (ActionResult errorActionResult) => Task.FromResult(errorActionResult));
    }

    /// <summary>
    /// Blocks the calling thread for up to the timeout and wraps the outcome in a completed task.
    /// WaitAny returns 0 for success, 1 for error, or WaitTimeout, and only 0 counts as success. If
    /// both events are set, the lower index, success, is returned.
    /// </summary>
    private Task<ActionResult> WaitForSdkInstalled(EventWaitHandle successSignal, EventWaitHandle errorSignal)
    {
        logger.LogInformation("Wait for Installer2 response");

        var waitHandles = new WaitHandle[] { successSignal, errorSignal };
        var timeout = TimeSpan.FromMinutes(WaitTimeoutMin);

        var signaledHandle = WaitHandle.WaitAny(waitHandles, timeout);
        var isSuccess = signaledHandle == 0;

        var operation = isSuccess ? "installed" : "error";
        logger.LogInformation($"Wait for SDK status: {operation}");

        return isSuccess
            ? Task.FromResult(ActionResult.Success)
            : Task.FromResult(ActionResult.Failure);
    }

    /// <summary>
    /// Checks for cancellation, finds the package by name among the current user's packages, and
    /// activates it through COM. On a negative HRESULT or an exception it falls back to launching
    /// through Explorer. It throws if the package is not registered.
    /// </summary>
    private Task<ActionResult> LaunchInstaller2(DeploymentResult deploymentResult)
    {
        session.SendActionData(InstallerActionType.Starting);

        if (session.IsInstallationCancelled())
        {
            logger.LogInformation("Launch is cancelled by user");
            return Task.FromResult(ActionResult.UserExit);
        }

        // An empty user security id means the current user.
        var packages = PackageManager.FindPackagesForUser(string.Empty);

        var installer2Info = packages.FirstOrDefault(e => e.Id.Name == Constants.Installer2PackageName);

        if (installer2Info != null)
        {
            try
            {
                logger.LogInformation("Package is found in system and ready to launch");

                // The application user model id has the form family name plus "!App", for example
                // "Pkg_abc" becomes "Pkg_abc!App".
                var appId = installer2Info.Id.FamilyName + "!App";
                var activationManager = new ApplicationActivationManagerClass();
                var hr = activationManager.ActivateApplication(appId, _isSilent ? "--silent" : string.Empty,
                    ActivateOptions.None, out _);

                // A negative HRESULT indicates failure.
                if (hr < 0)
                {
                    logger.LogWarning("ActivateApplication returned HRESULT {Hr}. Falling back to explorer launch.",
                        hr);
                    LaunchUsingExplorerShell(installer2Info);
                }
                else
                {
                    logger.LogInformation("Package Application is activated");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to activate packaged app with arguments, falling back to explorer launch." +
                                   installer2Info.Id.FamilyName);
                LaunchUsingExplorerShell(installer2Info);
            }
        }
        else
        {
            const string errorMessage = "No Package was found for GlobalDefender";
            logger.LogError(errorMessage);
            throw new InvalidOperationException(errorMessage);
        }

        return Task.FromResult(ActionResult.Success);
    }

    /// <summary>
    /// The optional silent flag is appended inside the same shell:AppsFolder argument string.
    /// WaitForExit waits for the explorer process, not for the launched app.
    /// </summary>
    private void LaunchUsingExplorerShell(Package info)
    {
        var silentArg = _isSilent ? " --silent" : string.Empty;
        var appsFolderPath = $"shell:AppsFolder\\{info.Id.FamilyName}!App{silentArg}";

        var p = Process.Start("explorer.exe", appsFolderPath);
        p?.WaitForExit();
    }

    /// <summary>
    /// Extracts the package, then registers it with the extracted folder as its external location.
    /// On success the Option holds null, so the next stage must not dereference its argument.
    /// </summary>
    private async Task<Option<DeploymentResult, ActionResult>> InstallInstaller2Package(string localAppLocation)
    {
        session.SendActionData(InstallerActionType.Installing);

        // The downloaded file is removed on cancellation because no later step will delete it.
        if (session.IsInstallationCancelled())
        {
            CleanDownloadedPackage(localAppLocation);
            logger.LogInformation("Package2 installation is cancelled by user");
            return Option.None<DeploymentResult, ActionResult>(ActionResult.UserExit);
        }

        var installDir = PathHelper.GetInstaller2InstallFolder();
        var isExtracted = ExtractInstaller2(localAppLocation, installDir);

        if (!isExtracted)
        {
            return Option.None<DeploymentResult, ActionResult>(ActionResult.Failure);
        }

        // RegisterSparsePackageAsync deletes the downloaded file in its finally block, whatever
        // the outcome.
        var registered = await RegisterSparsePackageAsync(localAppLocation, installDir);

        if (registered)
        {
            return Option.Some<DeploymentResult, ActionResult>(null);
        }

        // After a failed registration the extracted folder is removed. A cleanup error is only
        // logged, so Failure is still returned.
        try
        {
            if (Directory.Exists(installDir))
            {
                Directory.Delete(installDir, true);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to clean up install directory after registration failure: " + installDir);
        }

        return Option.None<DeploymentResult, ActionResult>(ActionResult.Failure);
    }

    /// <summary>
    /// Returns false and deletes the downloaded file on any exception. The existing folder is
    /// deleted first because ExtractToDirectory throws when a target file already exists.
    /// </summary>
    private bool ExtractInstaller2(string localAppLocation, string installDir)
    {
        try
        {
            if (Directory.Exists(installDir))
            {
                logger.LogInformation("Deleting existing Security Center folder");
                Directory.Delete(installDir, true);
            }

            Directory.CreateDirectory(installDir);
            ZipFile.ExtractToDirectory(localAppLocation, installDir);
            logger.LogInformation("MSIX extracted to " + installDir);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to extract MSIX to " + installDir);
            CleanDownloadedPackage(localAppLocation);
            return false;
        }

        return true;
    }

    /// <summary>
    /// A missing file is a no-op, and delete errors are logged and swallowed so callers never see
    /// them.
    /// </summary>
    private void CleanDownloadedPackage(string localAppLocation)
    {
        try
        {
            if (File.Exists(localAppLocation))
            {
                File.Delete(localAppLocation);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error deleting temporary file " + localAppLocation);
        }
    }

    /// <summary>
    /// COM class for the application activation manager. The runtime routes the extern call through
    /// the IApplicationActivationManager interface.
    /// </summary>
    [ComImport]
    [Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    [ClassInterface(ClassInterfaceType.None)]
    private class ApplicationActivationManagerClass : IApplicationActivationManager
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern int ActivateApplication(string appUserModelId, string arguments, ActivateOptions options,
            out uint processId);
    }

    /// <summary>
    /// Returns false if AddPackageByUriAsync throws. The Uri constructors sit outside the try, so
    /// packagePath must be absolute.
    /// </summary>
    private async Task<bool> RegisterSparsePackageAsync(string packagePath, string installDir)
    {
        // A trailing backslash marks the URI as a directory, so "C:\x" and "C:\x\" both become
        // "C:\x\".
        var trimmedInstall = installDir.TrimEnd('\\') + "\\";
        var externalLocation = new Uri(trimmedInstall);
        var packageUri = new Uri(packagePath);

        var packageManager = new PackageManager();
        var addOptions = new AddPackageOptions
        {
            ExternalLocationUri = externalLocation
        };

        try
        {
            await packageManager.AddPackageByUriAsync(packageUri, addOptions);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to register Sparse Package via PowerShell");
            return false;
        }
        finally
        {
            CleanDownloadedPackage(packagePath);
        }

        return true;
    }

    /// <summary>
    /// Flag values passed to ActivateApplication; only None is used here.
    /// </summary>
    private enum ActivateOptions : uint
    {
        None = 0x00000000,
        DesignMode = 0x00000002,
        NoErrorUI = 0x00000004,
        NoSplashScreen = 0x00000008
    }

    /// <summary>
    /// COM binds methods by vtable order, so ActivateApplication must stay the first declared
    /// member.
    /// </summary>
    [ComImport]
    [Guid("2E941141-7F97-4756-BA1D-9DECDE894A3D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IApplicationActivationManager
    {
        /// <summary>
        /// LPWStr marshals each string as a null-terminated UTF-16 pointer.
        /// </summary>
        int ActivateApplication(
            [MarshalAs(UnmanagedType.LPWStr)] string appUserModelId,
            [MarshalAs(UnmanagedType.LPWStr)] string arguments,
            ActivateOptions options,
            out uint processId);
    }
}
