/*
 * Carries one download percentage, computed by the client as received bytes times 100 over
 * Content-Length.
 */
namespace Norvevik.Antivirus.ApiClient.EventArgs;

public class DownloadProgressEventArgs : System.EventArgs
{
    public DownloadProgressEventArgs(int progressPercentage)
    {
        ProgressPercentage = progressPercentage;
    }

    public int ProgressPercentage { get; }
}
