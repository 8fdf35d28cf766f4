/*
 * Stored metronome with an optional audio track path, loop id, track settings, sequences and
 * markers. Its kind is derived from these fields.
 */
using Welrazo.Enums;
using System.Collections.Generic;

namespace Welrazo.Models
{
  public class MetronomeModel
  {
    public int Id { get; set; }
    public int PlaylistId { get; set; }
    public string Name { get; set; }
    public string AudioTrackFullPath { get; set; }
    public string EncryptedLoopId { get; set; }
    public AudioTrackMetronomeSettingsModel AudioTrackMetronomeSettings { get; set; }
    public int SequenceCount { get; set; }
    public int PositionOnPlaylist { get; set; }
    public List<MetronomeSequenceModel> MetronomeSequences { get; set; }
    public List<MetronomeMarkerModel> MetronomeMarkers { get; set; }

    public MetronomeType MetronomeType
    {
      get
      {
        // The checks run in order. A path with SequenceCount 0 is a plain audio track. A path with
        // sequences and a loop id is a practice loop. A path with sequences alone is an audio
        // track metronome. Anything else is a plain metronome. SequenceCount is read here, not the
        // list's count.
        if (!string.IsNullOrEmpty(AudioTrackFullPath) && SequenceCount == 0)
        {
          return MetronomeType.AudioTrack;
        }
        else if (!string.IsNullOrEmpty(AudioTrackFullPath) && SequenceCount > 0 && !string.IsNullOrEmpty(EncryptedLoopId))
        {
          return MetronomeType.PracticeLoop;
        }
        else if (!string.IsNullOrEmpty(AudioTrackFullPath) && SequenceCount > 0)
        {
          return MetronomeType.AudioTrackMetronome;
        }

        return MetronomeType.Metronome;
      }
    }

    /// <summary>
    /// Uses the same test as HasAudioTrack: true for any non-empty path, including metronomes that
    /// also have sequences.
    /// </summary>
    public bool IsAudioTrack()
    {
      return !string.IsNullOrEmpty(AudioTrackFullPath);
    }

    public bool HasAudioTrack()
    {
      return !string.IsNullOrEmpty(AudioTrackFullPath);
    }
  }
}
