/*
 * Stored per-metronome audio track settings. Volumes and balances are plain ints, and the two
 * custom flags decide whether the metronome volume and balance stored here override the global
 * settings.
 */
namespace Welrazo.Models
{
  public class AudioTrackMetronomeSettingsModel
  {
    public int Id { get; set; }
    public int MetronomeId { get; set; }
    public bool IsLooped { get; set; }
    public int CountInBars { get; set; }
    public int AudioTrackFramesOffset { get; set; }
    public bool IsUsingCustomMetronomeVolume { get; set; }
    public bool IsUsingCustomMetronomeBalance { get; set; }
    public int AudioTrackVolume { get; set; }
    public int MetronomeVolume { get; set; }
    public int AudioTrackBalance { get; set; }
    public int MetronomeSoundBalance { get; set; }
  }
}
