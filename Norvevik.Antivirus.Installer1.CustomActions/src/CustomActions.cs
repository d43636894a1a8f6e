/*
 * Runs the installer's main custom action: it reads flag arguments from the deferred custom action
 * data, sets up Serilog and a dependency injection container, then uninstalls, installs, or both.
 * Installation registers the device with the API when no customer id existed yet, uninstalls the
 * EPP SDK, and only then installs the main package; a failed install is followed by a cleanup
 * uninstall. Serilog's static logger is configured before the services are built, because the
 * logging registration uses that static logger. All async work is waited on synchronously, and an
 * exception inside the try block becomes a Failure result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norvevik.Antivirus.ApiClient;
using Norvevik.Antivirus.Installer1.CustomActions.Enums;
using Norvevik.Antivirus.Installer1.CustomActions.Extensions;
using Norvevik.Antivirus.Installer1.CustomActions.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Optional.Async.Extensions;
using Serilog;
using WixToolset.Dtf.WindowsInstaller;

namespace Norvevik.Antivirus.Installer1.CustomActions;

public class CustomActions
{
    static CustomActions()
    {
        // Runs once, before any custom action here executes, so HTTP calls made through
        // ServicePointManager in this process use TLS 1.2.
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
    }
    
    private const string PartnerId = "somePartnerId";
    private const bool IsStableChannel = true;
    
    private const string ActiveArgumentValue = "1";
    
    private const string SilentArgKey = "SILENT";
    private const string InstallArgKey = "INSTALL";
    private const string UpdateArgKey = "UPDATEMODE";
    private const string UninstallArgKey = "UNINSTALL";
    private const string SkipAgreementArgKey = "SKIPAGREEMENT";

    [CustomAction]
    public static ActionResult InstallMainApp(Session session)
    {
        // Only entries whose value is exactly "1" count as set flags; for example SILENT=0 is
        // treated the same as a missing SILENT.
        var args = session.CustomActionData.Where(arg => arg.Value == ActiveArgumentValue)
            .Select(arg => arg.Key).ToList();
        session.Log($"CUSTOM ACTION InstallMainApp STARTED args: {string.Join(";", args)}");
        
        var isUpdate = args.Contains(UpdateArgKey);
        var silentMode = args.Contains(SilentArgKey);
        var isUninstall = args.Contains(UninstallArgKey);
        var skipAgreement = args.Contains(SkipAgreementArgKey);
        // Install runs when INSTALL is set or UNINSTALL is absent: no flags means install only,
        // UNINSTALL alone means uninstall only, and both together mean uninstall followed by
        // install.
        var isInstall = args.Contains(InstallArgKey) || !isUninstall;
        
        // Updates return before logging and services are configured, so nothing else in this
        // method runs.
        if (isUpdate)
        {
            session.Log("CUSTOM ACTION skipped steps. Version Update");
            return ActionResult.Success;
        }
        
        var result = ActionResult.Success;
        try
        {
            session.SendActionData(InstallerActionType.Preparing);

            // Cancellation is checked right after the Preparing message and before any service is
            // created, so cancelling here leaves nothing to clean up.
            if (session.IsInstallationCancelled())
            {
                session.Log("CUSTOM ACTION Installation is cancelled by user during Preparing step");
                return ActionResult.UserExit;
            }
            
            session.Log("CUSTOM ACTION Initializing Serilog configuration");
            ConfigureSerilog(session);
            
            session.Log("CUSTOM ACTION Initializing services configuration");
            var services = new ServiceCollection();
            ConfigureCustomServices(services, session);
            
            // Disposing the provider at the end of the try block also disposes the singletons it
            // created, including the logging provider.
            using var serviceProvider = services.BuildServiceProvider();

            session.Log("CUSTOM ACTION Initializing services");
            var apiClient = serviceProvider.GetRequiredService<IAntivirusApiClient>();
            var idGenerator = serviceProvider.GetRequiredService<CustomerIdGenerator>();
            var uninstaller = serviceProvider.GetRequiredService<Uninstaller>();
            var installer = serviceProvider.GetRequiredService<Installer>();
            var logger = serviceProvider.GetRequiredService<ILogger<CustomActions>>();
            
            if (isUninstall)
            {
                // When both flags are set, this result is overwritten by the install result below.
                result = uninstaller.UninstallAsync().GetAwaiter().GetResult();
            }
            if (isInstall)
            {
                result = Install(idGenerator, logger, apiClient, silentMode, skipAgreement, uninstaller, installer);
                
                logger.LogInformation($"Installer2 installation result: {result}");
                if (result != ActionResult.Success)
                {
                    logger.LogInformation("Cleaning is started");
                    // The cleanup result is ignored, so the failed install result is still what
                    // gets returned.
                    uninstaller.UninstallAsync(true).GetAwaiter().GetResult();
                }
            }
        }
        catch (Exception ex)
        {
            result = ActionResult.Failure;
            // Written to the MSI session log directly, since Serilog may not have been configured
            // if the failure happened early.
            session.Log($"CUSTOM ACTION Fatal error in installer. Inner Message: {ex.InnerException?.Message ?? "-"}; Message: {ex.Message}; StackTrace: {ex.StackTrace}");
            Serilog.Log.Logger.Error(ex, "Fatal error in installer");
        }
        return result;
    }

    private static ActionResult Install(CustomerIdGenerator idGenerator, ILogger<CustomActions> logger, IAntivirusApiClient apiClient, bool silentMode, bool skipAgreement, Uninstaller uninstaller, Installer installer)
    {
        // Must be read before GetOrCreateCustomerId, which may create the id and would hide that
        // this is a first install.
        var isCustomerIdExists = idGenerator.HasExistingCustomerId();
        var customerId = idGenerator.GetOrCreateCustomerId();
        logger.LogInformation("Customer id is generated: " + customerId);
        
        if (!isCustomerIdExists)
        {
            apiClient.SendRegisterDeviceAsync(customerId, PartnerId, silentMode).ConfigureAwait(false).GetAwaiter()
                .GetResult();
            // The terms event is sent for interactive installs, or for silent ones only when
            // SKIPAGREEMENT is set; silent without SKIPAGREEMENT sends nothing.
            if (!silentMode || skipAgreement)
            {
                apiClient.SendTermsAcceptedEventAsync(customerId).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }
        
        logger.LogInformation("Configured and ready to install Installer2");

        // The main package is installed only if the EPP SDK uninstall succeeds; its success value
        // is ignored, and both an install exception and an uninstall error map to Failure.
        var uninstallEppSdkTask = uninstaller.UninstallEppSdk().MatchAsync(async _ =>
        {
            try
            {
                logger.LogInformation("Start Installer2 installation");
                return await installer.InstallAsync(PartnerId, silentMode, IsStableChannel);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Installer2 installation failed");
                return ActionResult.Failure;
            }
        }, err =>
        {
            logger.LogError(err, "Error during EPP SDK uninstallation");
            return Task.FromResult(ActionResult.Failure);
        });

        // Blocks because the custom action entry point must return synchronously.
        return uninstallEppSdkTask.GetAwaiter().GetResult();
    }
    
    private static void ConfigureSerilog(Session session)
    {
        try
        {
            var loggerConfiguration = new Serilog.LoggerConfiguration()
                .WriteTo.Sink(new WixSessionSink(session))
                .WriteTo.File("Logs/global_defender_log.txt", outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.EventLog("Global Defender", manageEventSource: true);

            Serilog.Log.Logger = loggerConfiguration.CreateLogger();
        }
        catch (Exception e)
        {
            // A failure is only logged to the session; Serilog.Log.Logger keeps whatever logger it
            // had before.
            session.Log($"CUSTOM ACTION Start Serilog configuration failed. Message: {e.Message}");
        }
    }

    private static void ConfigureCustomServices(IServiceCollection services, Session session)
    {
        // AddSerilog with no logger argument uses Serilog.Log.Logger, which ConfigureSerilog set
        // beforehand.
        services.AddLogging(builder => builder.AddSerilog(dispose: true));

        services.AddSingleton<AppConfig>();
        
        // Registered through a factory so RegistryService receives its logger and AppConfig
        // explicitly.
        services.AddSingleton(sp => 
            new RegistryService(
                sp.GetRequiredService<ILogger<RegistryService>>(),
                sp.GetRequiredService<AppConfig>()));
        services.AddSingleton<CustomerIdGenerator>();
        // The base path is resolved from AppConfig through the provider instead of being read
        // here.
        services.AddAntivirusApiClient(sp => sp.GetRequiredService<AppConfig>().ApiBasePath);
        // Makes the current MSI session resolvable from the container for services built by this
        // provider.
        services.AddSingleton(session);
        services.AddSingleton<Installer>();
        services.AddSingleton<Uninstaller>();
    }
}
