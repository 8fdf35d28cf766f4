/*
 * Plays an audio track, taken from a path or from a custom stream, together with a sequence-driven
 * metronome at an adjustable playback speed. It extends IMetronomeDiodeLighter and is disposable.
 * Playback is prepared by InitializePlayback and run by Play and Stop, while read-only properties
 * expose the current sequence, its index, remaining loops, count-in bars and metronome length.
 */
using Welrazo.MetronomeAudioTrack.Models;
using Welrazo.MultilayerAudio.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Welrazo.Timing;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public interface IAudioTrackMetronomePlayer : IMetronomeDiodeLighter, IDisposable
    {
        event EventHandler OnBarLooped;
        event EventHandler OnCurrentTrackEnded;

        IList<AudioTrackMetronomeSequence> AudioTrackMetronomeSequences { get; set; }
        AudioTrackMetronomeSettings AudioTrackMetronomeSettings { get; }
        Stream CustomAudioTrackStream { get; set; }
        string AudioTrackPath { get; set; }
        double PlaybackSpeed { get; set; }
        bool IsPlaying { get; }

        AudioTrackMetronomeSequence CurrentSequence { get; }
        int RemainingCountInBars { get; }

        /// <summary>
        /// Unlike the other position properties, CurrentMetronomeBar has a setter.
        /// </summary>
        int CurrentMetronomeBar { get; set; }

        int CurrentSequenceIndex { get; }
        int CurrentSequenceRemainingLoops { get; }
        int MetronomeLength { get; }

        void InitializePlayback();
        void Play();
        void Stop();
    }
}
