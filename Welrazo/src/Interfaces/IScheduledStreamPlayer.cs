/*
 * Contract for a disposable metronome player configured by tempo, meter, beat pattern, three sound
 * keys, balance and volume percent. Initialize, Start and Stop form its lifecycle, and two events
 * report each played tick with an int and each bar loop.
 */
using System;
using Welrazo.Enums;

namespace Welrazo.Interfaces
{
    public interface IScheduledStreamPlayer : IDisposable
    {
        int Tempo { get; set; }
        int MeterNumerator { get; set; }
        int MeterDenominator { get; set; }
        string BeatPattern { get; set; }
        string CowbellSoundKey { get; set; }
        string AccentSoundKey { get; set; }
        string HelperSoundKey { get; set; }
        MetronomeSoundBalance SoundBalance { get; set; }
        int SoundVolumePercent { get; set; }

        event EventHandler<int> OnTickPlayed;
        event EventHandler OnBarLooped;

        void Initialize();

        void Start();

        void Stop();
    }
}
