/*
 * Copies a stored per-track settings model and a list of sequence models onto a player's settings
 * object and sequence list. When the settings model is null, each field falls back to a default:
 * zero offset, track volume 100, track balance 0, no loop and no count-in. Metronome volume and
 * balance come from the app-wide settings unless the matching custom flag is set. Sequences are
 * rebuilt into new objects in list order, and the player's list is replaced rather than merged.
 */
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.MetronomeAudioTrack.Models;
using System;
using System.Collections.Generic;

namespace Welrazo.MetronomeAudioTrack.Engine
{
  public static class AudioTrackMetronomeConfigurator
  {
    public static void ConfigureSettings(IAudioTrackMetronomePlayer audioTrackMetronomePlayer,
      AudioTrackMetronomeSettingsModel audioTrackMetronomeSettings)
    {
      // Only the player is required. A null settings model is allowed and yields the defaults
      // below.
      if (audioTrackMetronomePlayer == null)
      {
        throw new ArgumentException(nameof(AudioTrackMetronomeConfigurator) + "."
          + nameof(ConfigureSettings) + " had null audioTrackMetronomePlayer passed.");
      }
      else
      {
        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackFramesOffset =
          audioTrackMetronomeSettings?.AudioTrackFramesOffset ?? 0;

        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume =
          audioTrackMetronomeSettings?.AudioTrackVolume ?? 100;

        // If the model is null or its custom flag is off, the global value is used, so a stored
        // MetronomeVolume has no effect until the flag is true.
        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume =
          audioTrackMetronomeSettings?.IsUsingCustomMetronomeVolume == true
            ? audioTrackMetronomeSettings.MetronomeVolume
            : StaticValues.Settings.MetronomeSoundVolumePercent;

        // The stored int maps directly onto the enum's underlying value; a null model gives value
        // 0.
        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackBalance =
          (Enums.MetronomeSoundBalance)(audioTrackMetronomeSettings?.AudioTrackBalance ?? 0);

        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeSoundBalance =
          audioTrackMetronomeSettings?.IsUsingCustomMetronomeBalance == true
            ? (Enums.MetronomeSoundBalance)audioTrackMetronomeSettings.MetronomeSoundBalance
            : StaticValues.Settings.MetronomeSoundBalance;

        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.IsLooped =
          audioTrackMetronomeSettings?.IsLooped ?? false;

        audioTrackMetronomePlayer.AudioTrackMetronomeSettings.CountInBars =
          audioTrackMetronomeSettings?.CountInBars ?? 0;
      }
    }

    public static void ConfigureSequences(IAudioTrackMetronomePlayer audioTrackMetronomePlayer,
      List<MetronomeSequenceModel> metronomeSequences)
    {
      if (audioTrackMetronomePlayer == null || metronomeSequences == null)
      {
        throw new ArgumentException(nameof(AudioTrackMetronomeConfigurator) + "."
          + nameof(ConfigureSequences) + " had null audioTrackMetronomePlayer or metronomeSequences passed.");
      }
      else
      {
        List<AudioTrackMetronomeSequence> audioTrackMetronomeSequences = new List<AudioTrackMetronomeSequence>();
        // Ids and SequencePosition are not copied, so playback order comes only from the order of
        // the list passed in.
        foreach (MetronomeSequenceModel metronomeSequence in metronomeSequences)
        {
          audioTrackMetronomeSequences.Add(new AudioTrackMetronomeSequence(metronomeSequence.MeterNumerator,
              metronomeSequence.MeterDenominator, metronomeSequence.Tempo, metronomeSequence.BeatPattern,
              metronomeSequence.LoopCount));
        }

        audioTrackMetronomePlayer.AudioTrackMetronomeSequences = audioTrackMetronomeSequences;
      }
    }
  }
}
