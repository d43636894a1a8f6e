/*
 * Calls the vendor API over one HttpClient whose base address the caller supplies, with every
 * request path relative to it. The three POST methods send a JSON body and throw on a non-2xx
 * answer. DownloadInstaller streams a package into a new .msix file in the temp folder and raises
 * InstallerDownloadProgress as bytes arrive.
 */
namespace Norvevik.Antivirus.ApiClient;

using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Optional;

internal class AntivirusApiClient : IAntivirusApiClient
{
    /// <summary>
    /// Size of each read and write in the download loop, so one progress event is raised for each
    /// chunk of at most this many bytes.
    /// </summary>
    private const int DownloadBufferSize = 81920;

    private readonly HttpClient httpClient;

    public AntivirusApiClient(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    public event EventHandler<EventArgs.DownloadProgressEventArgs> InstallerDownloadProgress;

    public Task SendRegisterDeviceAsync(string customerId, string partnerId, bool silentMode)
    {
        // The anonymous object is written with its property names, e.g.
        // {"customerId":"…","partnerId":"…","silentMode":false}.
        return PostAsync("devices/register", new { customerId, partnerId, silentMode });
    }

    public Task SendTermsAcceptedEventAsync(string customerId)
    {
        return PostAsync("events/terms-accepted", new { customerId });
    }

    public Task SendUninstalledEventAsync(string deviceId)
    {
        return PostAsync("events/uninstalled", new { deviceId });
    }

    public async Task<Option<string>> DownloadInstaller(string deviceId, bool isStableChannel, string artifactType,
        CancellationToken cancellationToken)
    {
        // Example: "app", "d1" and the stable channel give installers/app?deviceId=d1&stable=true.
        // Escaping keeps a '/', '?' or '&' inside a value from changing the path or query.
        var requestUri = "installers/" + Uri.EscapeDataString(artifactType) + "?deviceId=" +
                         Uri.EscapeDataString(deviceId) + "&stable=" + (isStableChannel ? "true" : "false");
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
        // instead of being buffered whole.
        using var response = await httpClient
            .GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        // Only 200 counts. Any other status, including other 2xx codes, gives None rather than an
        // exception.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            return Option.None<string>();
        }

        // Null when the server sends no Content-Length; then no progress is raised.
        var totalBytes = response.Content.Headers.ContentLength;
        // A fresh GUID name per call keeps downloads from overwriting each other. On success the
        // file is left for the caller.
        var packagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msix");
        try
        {
            using var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var target = File.Create(packagePath);
            var buffer = new byte[DownloadBufferSize];
            long receivedBytes = 0;
            while (true)
            {
                // Checked on every pass, so a cancel between chunks also stops the loop.
                cancellationToken.ThrowIfCancellationRequested();
                var read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }

                await target.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                receivedBytes += read;
                // A null or zero length compares false here, which also keeps the division below
                // from dividing by zero.
                if (totalBytes > 0)
                {
                    // Integer percentage, multiplied before dividing: 40960 of 81920 bytes gives
                    // 50.
                    InstallerDownloadProgress?.Invoke(this,
                        new EventArgs.DownloadProgressEventArgs((int)(receivedBytes * 100 / totalBytes.Value)));
                }
            }
        }
        catch
        {
            // A cancelled or broken download leaves no partial file behind.
            File.Delete(packagePath);
            // Rethrows the original exception, e.g. OperationCanceledException on cancel, after
            // the partial file is deleted.
            throw;
        }

        return Option.Some(packagePath);
    }

    /// <summary>
    /// Throws when the API does not answer 2xx.
    /// </summary>
    private async Task PostAsync(string requestUri, object body)
    {
        using var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        using var response = await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
        // Throws HttpRequestException for any status outside 200–299.
        response.EnsureSuccessStatusCode();
    }
}
