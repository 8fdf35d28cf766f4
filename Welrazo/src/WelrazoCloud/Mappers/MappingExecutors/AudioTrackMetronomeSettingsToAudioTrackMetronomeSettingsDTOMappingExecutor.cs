/*
 * Copies local audio-track metronome settings into the cloud DTO, turning each int balance into
 * the SoundBalance enum. This mirrors the DTO-to-model executor.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using ApiClient.DTO.Enums;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class AudioTrackMetronomeSettingsToAudioTrackMetronomeSettingsDTOMappingExecutor : IMappingExecutor<AudioTrackMetronomeSettingsModel, AudioTrackMetronomeSettingsDTO>
    {
        public AudioTrackMetronomeSettingsDTO Map(AudioTrackMetronomeSettingsModel source)
        {
            if (source == null)
            {
                // Null settings map to null, so a metronome without settings still uploads.
                return null;
            }

            return new AudioTrackMetronomeSettingsDTO
            {
                IsLooped = source.IsLooped,
                CountInBars = source.CountInBars,
                AudioTrackFramesOffset = source.AudioTrackFramesOffset,

                IsUsingCustomMetronomeVolume = source.IsUsingCustomMetronomeVolume,
                IsUsingCustomMetronomeBalance = source.IsUsingCustomMetronomeBalance,
                AudioTrackVolume = source.AudioTrackVolume,
                MetronomeVolume = source.MetronomeVolume,
                AudioTrackBalance = (SoundBalance)source.AudioTrackBalance,
                MetronomeSoundBalance = (SoundBalance)source.MetronomeSoundBalance,
            };
        }
    }
}
