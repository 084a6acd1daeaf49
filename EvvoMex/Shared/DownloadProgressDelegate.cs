/*
 * Handler signature for events reporting DownloadProgressEventArgs.
 */
using EvvoMex.Shared;

namespace EvvoMex.Shared
{
    public delegate void DownloadProgressDelegate(object sender, DownloadProgressEventArgs args);
}
