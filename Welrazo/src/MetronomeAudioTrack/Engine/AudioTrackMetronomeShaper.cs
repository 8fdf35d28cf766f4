using System;
using System.Threading.Tasks;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public class AudioTrackMetronomeShaper : IAudioTrackMetronomeShaper
    {
        /// <summary>
        /// The number of milliseconds of a 44.1 kHz PCM audio frame.
        /// <para>
        /// Streams should be 44100 Hz and their frames should be 1486 bytes in size, resulting in an FPS of 29.633...
        /// => 1000 / (44100 / 1486) => about 33 ms for each frame update.
        /// </para>
        /// </summary>
        private const int FrameLengthMilliseconds = 33;

        public Task PlayWithFadeIn(IAudioTrackMetronomePlayer audioTrackMetronomePlayer, uint durationMilliseconds, int targetAudioTrackVolume, int targetMetronomeVolume)
        {
            // A 1000 ms fade gives 30 steps, so a target of 90 goes up 3 per step; the step is at
            // least 1. A duration under 33 ms counts as a single step.
            uint targetFrames = Math.Max(durationMilliseconds / FrameLengthMilliseconds, 1u);
            int audioVolumeStep = Math.Max((int)(targetAudioTrackVolume / targetFrames), 1);
            int metronomeVolumeStep = Math.Max((int)(targetMetronomeVolume / targetFrames), 1);

            audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume = 0;
            audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume = 0;
            audioTrackMetronomePlayer.Play();

            return Task.Run(async () =>
            {
                while (audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume < targetAudioTrackVolume ||
                    audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume < targetMetronomeVolume)
                {
                    // Capped at the target and at 100; if a target is above 100, the loop never
                    // ends.
                    audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume = Math.Min(Math.Min(audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume + audioVolumeStep, targetAudioTrackVolume), 100);
                    audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume = Math.Min(Math.Min(audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume + metronomeVolumeStep, targetMetronomeVolume), 100);
                    await Task.Delay(FrameLengthMilliseconds);
                }
            });
        }

        public Task StartFadeOut(IAudioTrackMetronomePlayer audioTrackMetronomePlayer, uint durationMilliseconds)
        {
            uint targetFrames = Math.Max(durationMilliseconds / FrameLengthMilliseconds, 1u);
            // Steps are sized from the current volumes, so fading from 60 over 990 ms takes 2 per
            // step.
            int audioVolumeStep = Math.Max((int)(audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume / targetFrames), 1);
            int metronomeVolumeStep = Math.Max((int)(audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume / targetFrames), 1);

            return Task.Run(async () =>
            {
                while (audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume > 0 ||
                       audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume > 0)
                {
                    audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume = Math.Max(audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume - audioVolumeStep, 0);
                    audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume = Math.Max(audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume - metronomeVolumeStep, 0);
                    await Task.Delay(FrameLengthMilliseconds);
                }
            });
        }
    }
}
