/*
 * Disposable player that plays or reloads one metronome sound by MetronomeSoundType and uses three
 * settable sound keys for cowbell, accent and helper.
 */
using Welrazo.Enums;
using System;

namespace Welrazo.Interfaces
{
    public interface ISoundPlayer : IDisposable
    {
        string CowbellSoundKey { get; set; }
        string AccentSoundKey { get; set; }
        string HelperSoundKey { get; set; }

        void Initialize();

        void ReloadSound(MetronomeSoundType metronomeSoundType);

        void Play(MetronomeSoundType soundType);
    }
}
