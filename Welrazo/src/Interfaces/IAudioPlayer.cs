/*
 * Declares a disposable audio player. A track path is set, and OnCurrentTrackReady and
 * OnCurrentTrackEnded report the track's readiness and its end. Play, Pause and Stop drive a state
 * exposed as PlayerState. Position and duration are given both as TimeSpan and as whole seconds,
 * and playback speed is settable.
 */
using System;
using Welrazo.Enums;

namespace Welrazo.Interfaces
{
    public interface IAudioPlayer : IDisposable
	{
		event EventHandler<string> OnCurrentTrackReady;

        event EventHandler OnCurrentTrackEnded;

		string MissingTrackErrorMessage { get; set; }

        string CurrentTrackPath { get; }

        TimeSpan CurrentTrackDuration { get; }

        int CurrentTrackDurationSeconds { get; }

        TimeSpan CurrentPlayerPosition { get; set; }

        int CurrentPlayerPositionSeconds { get; set; }

        double PlaybackSpeed { get; set; }

        MediaPlayerState PlayerState { get; }

        bool CanStartPlaying { get; }

        void SetCurrentTrackPath(string path);

        void Play();

        void Pause();

        void Stop();
    }
}
