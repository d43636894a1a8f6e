namespace Norvevik.Antivirus.ApiClient;

using System;
using System.Threading;
using System.Threading.Tasks;
using Optional;

/// <summary>
/// The vendor API: device registration, events, and the app package download.
/// </summary>
public interface IAntivirusApiClient
{
    /// <summary>
    /// Raised as the package download goes on, with the share received so far.
    /// </summary>
    event EventHandler<EventArgs.DownloadProgressEventArgs> InstallerDownloadProgress;

    Task SendRegisterDeviceAsync(string customerId, string partnerId, bool silentMode);

    Task SendTermsAcceptedEventAsync(string customerId);

    Task SendUninstalledEventAsync(string deviceId);

    /// <summary>
    /// Downloads the package of the given artifact type to a file in the temp folder and returns its
    /// path, or None when the API has none.
    /// </summary>
    Task<Option<string>> DownloadInstaller(string deviceId, bool isStableChannel, string artifactType,
        CancellationToken cancellationToken);
}
