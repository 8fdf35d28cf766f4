/*
 * Immutable snapshot of a conversion's progress as processed and total byte counts; no ratio is
 * computed here.
 */
namespace Welrazo.MetronomeAudioTrack.Models
{
  public readonly struct AudioConverterProgress
  {
    public long ProcessedBytes { get; }
    public long TotalBytes { get; }

    public AudioConverterProgress(long processedBytes, long totalBytes)
    {
      ProcessedBytes = processedBytes;
      TotalBytes = totalBytes;
    }
  }
}
