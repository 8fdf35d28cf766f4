/*
 * Maps a metronome sound balance onto a text-to-speech engine's stereo pan, so speech can follow
 * the metronome's side.
 */
using Welrazo.Enums;
using Shared.PlatformComponents.TextToSpeech.Interfaces;

namespace Welrazo.Helpers
{
    public static class SpeechEngineExtensions
    {
        /// <summary>
        /// Pans speech as the metronome's balance: -1 left, 1 right, 0 for anything else.
        /// </summary>
        public static void PanAsMetronome(this ISpeechEngine speechEngine, MetronomeSoundBalance balance)
        {
            switch (balance)
            {
                case MetronomeSoundBalance.Left:
                    speechEngine.Pan = -1;
                    break;
                case MetronomeSoundBalance.Right:
                    speechEngine.Pan = 1;
                    break;
                // Covers every balance other than Left and Right, including undefined enum values,
                // and centres the speech.
                default:
                    speechEngine.Pan = 0;
                    break;
            }
        }
    }
}
