/*
 * Copies cloud audio-track metronome settings into the local model, turning each balance value
 * into an int. Unlike most executors here, it accepts a null source.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class AudioTrackMetronomeSettingsDTOToAudioTrackMetronomeSettingsModelMappingExecutor : IMappingExecutor<AudioTrackMetronomeSettingsDTO, AudioTrackMetronomeSettingsModel>
    {
        public AudioTrackMetronomeSettingsModel Map(AudioTrackMetronomeSettingsDTO source)
        {
            // Returning null rather than throwing lets a metronome with no settings restore with
            // null settings.
            if (source == null)
            {
                return null;
            }

            return new AudioTrackMetronomeSettingsModel
            {
                IsLooped = source.IsLooped,
                CountInBars = source.CountInBars,
                AudioTrackFramesOffset = source.AudioTrackFramesOffset,

                IsUsingCustomMetronomeVolume = source.IsUsingCustomMetronomeVolume,
                IsUsingCustomMetronomeBalance = source.IsUsingCustomMetronomeBalance,
                AudioTrackVolume = source.AudioTrackVolume,
                MetronomeVolume = source.MetronomeVolume,
                AudioTrackBalance = (int)source.AudioTrackBalance,
                MetronomeSoundBalance = (int)source.MetronomeSoundBalance
            };
        }
    }
}
