/*
 * Runs the InstallMainApp custom action end to end against a local HTTP API. Each test starts from
 * a clean device: registry keys deleted, all user packages removed, and a new temp folder used as
 * the 64-bit Program Files. Tests then assert on the API calls recorded, the steps reported
 * through ActionData, the log, the registry and the registered package. Run builds a Session that
 * records steps and answers Cancel once a chosen step arrives. A thread meanwhile plays the
 * launched app by setting a named success or error event until the action returns.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Norvevik.Antivirus.ApiServer;
using Norvevik.Antivirus.Installer1.CustomActions.Enums;
using Norvevik.Antivirus.Installer1.CustomActions.Models;
using Windows.Management.Deployment;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

namespace Norvevik.Antivirus.Installer1.Tests;

/// <summary>
/// Runs the custom action as the installer does, against the API stand-in. The tests share the
/// registry, the API's port and the folders, so they stay in this one class and run one at a time.
/// </summary>
public class InstallMainAppTests : IDisposable
{
    /// <summary>
    /// Uninstall entry that one test fills in, and that ResetDevice deletes before and after each
    /// test.
    /// </summary>
    private const string EppUninstallKey =
        "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{68E1CCB4-4965-4713-BDEB-77F6D6C9BF9D}_is1";

    /// <summary>
    /// Found once per process by walking up from the test binaries' folder.
    /// </summary>
    private static readonly string RepoRoot = FindRepoRoot();
    /// <summary>
    /// Read from app config, for the same key the action writes under; ReadDeviceValue and
    /// ResetDevice use it.
    /// </summary>
    private static readonly string RegistryPath = ConfigurationManager.AppSettings["RegistryPath"];

    static InstallMainAppTests()
    {
        // Runs once per process: the repository's stubs/bin folder goes first on PATH, so programs
        // started by name resolve there before any system copy.
        Environment.SetEnvironmentVariable("PATH",
            Path.Combine(RepoRoot, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// Unique per test, because xUnit creates a new instance of the class for each test.
    /// </summary>
    private readonly string programFiles = Path.Combine(Path.GetTempPath(), "gd-tests-" + Guid.NewGuid());
    /// <summary>
    /// Run's log callback adds to this list under a lock on it.
    /// </summary>
    private readonly List<string> log = new();
    private readonly List<SessionActionInfo> steps = new();
    /// <summary>
    /// Replaced by MissingPackageFails, which restarts the server on another folder.
    /// </summary>
    private ApiServer.ApiServer api;

    public InstallMainAppTests()
    {
        // Clears registry state left by an earlier run that failed before its Dispose.
        ResetDevice();
        var packageManager = new PackageManager();
        // ToList takes a snapshot before removing; every package of the current user is removed,
        // and each removal is waited on.
        foreach (var package in packageManager.FindPackagesForUser(string.Empty).ToList())
        {
            packageManager.RemovePackageAsync(package.Id.FullName).Wait();
        }

        Directory.CreateDirectory(programFiles);
        // Points the 64-bit Program Files variable at the temp folder, so the install lands under
        // programFiles, where InstallFolder looks.
        Environment.SetEnvironmentVariable("ProgramW6432", programFiles);
        // A GET of installers/app is served by zipping the app folder inside this packages folder.
        StartApi(Path.Combine(RepoRoot, "stubs", "ApiServer", "packages"));
    }

    private string InstallFolder => Path.Combine(programFiles, "Global Defender Components", "Global Defender Security Center");

    public void Dispose()
    {
        // Closes the listener before the folders go, then clears the registry again.
        api.Dispose();
        Directory.Delete(programFiles, true);
        ResetDevice();
    }

    [Fact]
    public void InstallRegistersDeviceDownloadsRegistersAndLaunchesTheApp()
    {
        // Counted so the test can check at the end that the downloaded package file was deleted.
        var downloadsBefore = Directory.GetFiles(Path.GetTempPath(), "*.msix").Length;

        Assert.Equal(ActionResult.Success, Run("INSTALL=1"));

        var register = Single("devices/register");
        Assert.False((bool)register.Body["silentMode"]);
        // The customer id is the same one sent with terms acceptance and used as the deviceId of
        // the download query.
        Assert.Equal((string)register.Body["customerId"], (string)Single("events/terms-accepted").Body["customerId"]);
        Assert.Equal((string)register.Body["customerId"], Single("installers/app").QueryDeviceId);
        Assert.True(File.Exists(Path.Combine(InstallFolder, "AppxManifest.xml")));
        // TrimEnd drops a trailing '/' the reported location may carry.
        Assert.Equal(InstallFolder, RegisteredApp().InstalledLocation.Path.TrimEnd('/'));
        // A Downloading step at 100 shows the client's progress events reached the installer.
        Assert.Contains(steps, s => s.Action == InstallerActionType.Downloading && s.Percentage == 100);
        // An unchanged count means the temp .msix was deleted after installing.
        Assert.Equal(downloadsBefore, Directory.GetFiles(Path.GetTempPath(), "*.msix").Length);
        Assert.Contains(log, line => line.Contains("Installer2 installation result: Success"));
    }

    [Fact]
    public void SecondInstallOnTheSameDeviceDoesNotRegisterAgain()
    {
        // The first run stores a customer id. The second reuses it, so register is sent once while
        // both runs download.
        Assert.Equal(ActionResult.Success, Run(string.Empty));
        Assert.Equal(ActionResult.Success, Run("INSTALL=1"));

        Single("devices/register");
        Assert.Equal(2, api.Calls.Count(c => c.Path == "installers/app"));
    }

    [Fact]
    public void SilentInstallSendsTermsAcceptedOnlyWithSkipAgreement()
    {
        // Silent without SKIPAGREEMENT: the device is registered and SilentMode is stored as "1",
        // but terms acceptance is never sent.
        Assert.Equal(ActionResult.Success, Run("SILENT=1;INSTALL=0"));
        Assert.True((bool)Single("devices/register").Body["silentMode"]);
        Assert.Equal("1", ReadDeviceValue("SilentMode"));
        Assert.DoesNotContain(api.Calls, c => c.Path == "events/terms-accepted");

        // Cleared so the second run registers afresh.
        ResetDevice();
        Assert.Equal(ActionResult.Success, Run("SILENT=1;SKIPAGREEMENT=1"));
        Single("events/terms-accepted");
    }

    [Fact]
    public void UpdateTouchesNothing()
    {
        // UPDATEMODE=1 wins over INSTALL=1: no API call, no files, no customer id.
        Assert.Equal(ActionResult.Success, Run("UPDATEMODE=1;INSTALL=1"));

        Assert.Empty(api.Calls);
        Assert.Empty(Directory.GetFileSystemEntries(programFiles));
        Assert.Null(ReadDeviceValue("CustomerId"));
    }

    [Fact]
    public void UninstallRemovesWhatTheInstallLeft()
    {
        // Silent install so the run needs no terms acceptance; its customer id later comes back as
        // the uninstall event's deviceId.
        Assert.Equal(ActionResult.Success, Run("SILENT=1"));
        var deviceId = (string)Single("devices/register").Body["customerId"];

        Assert.Equal(ActionResult.Success, Run("UNINSTALL=1"));

        Assert.Equal(deviceId, (string)Single("events/uninstalled").Body["deviceId"]);
        Assert.Null(ReadDeviceValue("CustomerId"));
        Assert.Null(ReadDeviceValue("SilentMode"));
        Assert.Null(RegisteredApp());
        Assert.Empty(Directory.GetFileSystemEntries(programFiles));
    }

    [Fact]
    public void CancelAtAReportedStepEndsInUserExit()
    {
        // Cancelling at the very first reported step stops the action before any API call.
        Assert.Equal(ActionResult.UserExit, Run("INSTALL=1", cancelAt: _ => true));
        Assert.Empty(api.Calls);

        // Cancel once the download reports progress above 0. The download was requested once, but
        // Installing is never reported and no package is registered.
        Assert.Equal(ActionResult.UserExit,
            Run("INSTALL=1", cancelAt: s => s.Action == InstallerActionType.Downloading && s.Percentage > 0));
        Single("installers/app");
        Assert.DoesNotContain(steps, s => s.Action == InstallerActionType.Installing);
        Assert.Null(RegisteredApp());

        // Cancelling as late as the Starting step still ends in UserExit.
        Assert.Equal(ActionResult.UserExit, Run("INSTALL=1", cancelAt: s => s.Action == InstallerActionType.Starting));
    }

    [Fact]
    public void AppSignallingErrorFailsAndRollsBack()
    {
        // The app thread sets the error event instead of the success one.
        Assert.Equal(ActionResult.Failure, Run("INSTALL=1", appSucceeds: false));

        // An Uninstalling step shows the failed install was rolled back.
        Assert.Contains(steps, s => s.Action == InstallerActionType.Uninstalling);
        Assert.False(Directory.Exists(InstallFolder));
        Assert.Null(RegisteredApp());
    }

    [Fact]
    public void MissingPackageFails()
    {
        // The new folder has no app subfolder, so the package request gets 404.
        api.Dispose();
        StartApi(programFiles);

        Assert.Equal(ActionResult.Failure, Run("INSTALL=1"));
        // The download is attempted once, but nothing is installed.
        Single("installers/app");
        Assert.DoesNotContain(steps, s => s.Action == InstallerActionType.Installing);
    }

    [Fact]
    public void EppSdkUninstallerPrintingNothingFailsBeforeInstalling()
    {
        // Puts a shell script that exits 0 and prints nothing where an EPP SDK uninstaller is
        // expected; chmod makes it executable on a Unix-like host.
        var sdkFolder = Path.Combine(programFiles, "EPP SDK");
        Directory.CreateDirectory(sdkFolder);
        var uninstaller = Path.Combine(sdkFolder, "endpointprotection.exe");
        File.WriteAllText(uninstaller, "#!/bin/sh\nexit 0\n");
        Process.Start("chmod", "+x \"" + uninstaller + "\"").WaitForExit();
        using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (var key = machine.CreateSubKey(EppUninstallKey))
        {
            // Registers the fake SDK folder as its install location under the uninstall key.
            key.SetValue("InstallLocation", sdkFolder);
        }

        Assert.Equal(ActionResult.Failure, Run("INSTALL=1"));

        // The action fails before downloading anything.
        Assert.DoesNotContain(api.Calls, c => c.Path == "installers/app");
        Assert.False(Directory.Exists(InstallFolder));
        Assert.Null(RegisteredApp());
    }

    /// <summary>
    /// Calls the action as the installer does, answering Cancel from the first step that
    /// <paramref name="cancelAt"/> picks, while playing the launched app, which signals success or error.
    /// </summary>
    private ActionResult Run(string customActionData, Func<SessionActionInfo, bool> cancelAt = null, bool appSucceeds = true)
    {
        // Only steps are cleared per run; log and api.Calls build up across runs within a test.
        steps.Clear();
        var cancelled = false;
        var session = new Session(customActionData, line => { lock (log) log.Add(line); }, (type, record) =>
        {
            if (type == InstallMessage.ActionData)
            {
                // record[1] holds the SessionActionInfo JSON written by SendActionData.
                var step = JsonConvert.DeserializeObject<SessionActionInfo>((string)record[1]);
                steps.Add(step);
                // The |= keeps cancelled set once true, so every later message is answered Cancel,
                // including progress messages. The == true makes a null cancelAt count as false.
                cancelled |= cancelAt?.Invoke(step) == true;
            }

            return cancelled ? MessageResult.Cancel : MessageResult.OK;
        });

        using var done = new ManualResetEvent(false);
        var app = new Thread(() =>
        {
            using var signal = new EventWaitHandle(false, EventResetMode.ManualReset,
                appSucceeds ? "Global\\GlobalDefenderSdkInstallSuccess" : "Global\\GlobalDefenderSdkInstallError");
            // Sets the event every 100 ms until Run's finally sets done.
            while (!done.WaitOne(100))
            {
                signal.Set();
            }
        });
        app.Start();
        try
        {
            // The finally below stops and joins the app thread even if the action throws.
            return CustomActions.CustomActions.InstallMainApp(session);
        }
        finally
        {
            done.Set();
            app.Join();
        }
    }

    private void StartApi(string packagesFolder)
    {
        // Prefix for HttpListener read from app config.
        api = new ApiServer.ApiServer(ConfigurationManager.AppSettings["ApiBasePath"], packagesFolder);
        api.Start();
    }

    /// <summary>
    /// Fails unless exactly one recorded call has this path, and returns that call.
    /// </summary>
    private ApiCall Single(string path) => Assert.Single(api.Calls, c => c.Path == path);

    /// <summary>
    /// Null when no package with that name is registered.
    /// </summary>
    private static Windows.ApplicationModel.Package RegisteredApp() =>
        new PackageManager().FindPackagesForUser(string.Empty).SingleOrDefault(p => p.Id.Name == "GlobalDefender");

    private static string ReadDeviceValue(string name)
    {
        using var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var key = machine.OpenSubKey(RegistryPath);
        // Gives null when the key or value is missing, or the value is not a string.
        return key?.GetValue(name) as string;
    }

    private static void ResetDevice()
    {
        using var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        // The false argument means a missing key does not throw.
        machine.DeleteSubKeyTree(RegistryPath, false);
        machine.DeleteSubKeyTree(EppUninstallKey, false);
    }

    private static string FindRepoRoot()
    {
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        // If no folder up to the root holds the solution file, GetDirectoryName returns null and
        // Path.Combine throws.
        while (!File.Exists(Path.Combine(folder, "GlobalDefender.slnx")))
        {
            // BaseDirectory ends with a separator. Without TrimEnd, GetDirectoryName would return
            // the same folder and loop forever.
            folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
        }

        return folder;
    }
}
