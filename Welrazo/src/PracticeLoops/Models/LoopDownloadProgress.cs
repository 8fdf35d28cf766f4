/*
 * Immutable snapshot of a download's progress, holding the bytes received so far and the total
 * bytes, both set once in the constructor.
 */
namespace Welrazo.PracticeLoops.Models
{
    public readonly struct LoopDownloadProgress
    {
        public long DownloadedBytes { get; }

        public long TotalBytes { get; }

        public LoopDownloadProgress(long downloadedBytes, long totalBytes)
        {
            DownloadedBytes = downloadedBytes;
            TotalBytes = totalBytes;
        }
    }
}
