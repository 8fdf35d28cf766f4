/*
 * Plays one audio track at a time through an Android MediaPlayer and reports its duration,
 * position, speed and state to shared code as an IAudioPlayer registered with the Xamarin.Forms
 * DependencyService. SetCurrentTrackPath resets the player and loads a file under the personal
 * folder, or a bundled raw resource when that file is absent, then starts asynchronous
 * preparation. The Prepared callback rewinds, sets _canStartPlaying and raises
 * OnCurrentTrackReady. Play works only once that flag is set, and completion of a playing track,
 * Stop and Dispose clear it again. Dispose releases the native player, and the next
 * SetCurrentTrackPath builds a fresh one.
 */
using System;
using System.IO;

using Android.Content;
using Android.Media;
using Android.OS;

using Xamarin.Forms;
using Welrazo.Interfaces;
using Welrazo.Enums;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.AudioPlayer))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class AudioPlayer : IAudioPlayer
    {
        /// <summary>
        /// Requested speed, kept here so a value set while not playing can be applied at the next
        /// Play.
        /// </summary>
        double _playbackSpeed;
        string _currentTrackPath;
        /// <summary>
        /// Tracked by this class rather than read from MediaPlayer; it changes only in Play, Pause,
        /// Stop, Dispose, InitializeMediaPlayer and the completion handler.
        /// </summary>
        MediaPlayerState _playerState;

        MediaPlayer _mediaPlayer;

        bool _isDisposed;
        /// <summary>
        /// True from the Prepared callback until the next SetCurrentTrackPath, Stop, completion or
        /// Dispose; while false, duration and position read as zero and Play does nothing.
        /// </summary>
        bool _canStartPlaying;

        public event EventHandler OnCurrentTrackEnded;
        public event EventHandler<string> OnCurrentTrackReady;

        public string MissingTrackErrorMessage { get; set; }

        public string CurrentTrackPath
        {
            // Relative track paths resolve against the personal folder; Path.Combine throws
            // ArgumentNullException while no track path has been set.
            get => Path.Combine(System.Environment.GetFolderPath(
                   System.Environment.SpecialFolder.Personal), _currentTrackPath);
        }

        public TimeSpan CurrentTrackDuration =>
            _canStartPlaying ? 
            TimeSpan.FromMilliseconds(_mediaPlayer?.Duration ?? 0) : 
            TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// Whole seconds by integer division, e.g. a 125,999 ms track reports 125.
        /// </summary>
        public int CurrentTrackDurationSeconds =>
            _canStartPlaying ?
            (_mediaPlayer?.Duration ?? 0) / 1000 :
            0;

        public double PlaybackSpeed
        {
            get => _playbackSpeed;
            set
            {
                _playbackSpeed = value;
                // While paused or stopped the new speed is only stored; Play applies it before
                // starting.
                if (_playerState == MediaPlayerState.Playing)
                    SetCurrentPlaybackSpeed();
            }
        }

        public TimeSpan CurrentPlayerPosition
        {
            get => _canStartPlaying ? 
                TimeSpan.FromMilliseconds(_mediaPlayer?.CurrentPosition ?? 0) : 
                TimeSpan.FromMilliseconds(0);

            // Seeks on the native player directly, without checking _canStartPlaying.
            set => _mediaPlayer?.SeekTo((int)value.TotalMilliseconds);
        }

        public int CurrentPlayerPositionSeconds
        {
            get => _canStartPlaying ?
                (_mediaPlayer?.CurrentPosition ?? 0) / 1000 :
                0;

            // Seconds are scaled to milliseconds, e.g. 90 becomes SeekTo(90000).
            set => _mediaPlayer?.SeekTo(value * 1000);
        }

        public MediaPlayerState PlayerState => _playerState;

        public bool CanStartPlaying => _canStartPlaying;

        #region Ctor
        public AudioPlayer()
        {
            InitializeMediaPlayer();
            _playbackSpeed = 1.0D;
        }

        /// <summary>
        /// https://developer.xamarin.com/api/type/Android.Media.MediaPlayer/
        /// </summary>
        void InitializeMediaPlayer()
        {
            _playerState = MediaPlayerState.Stopped;

            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.SetAudioStreamType(Android.Media.Stream.Music);
            _mediaPlayer.SetVolume(100, 100);

            // Both handlers are detached again in Dispose before the player is released.
            _mediaPlayer.Prepared += MediaPlayer_Prepared;
            _mediaPlayer.Completion += MediaPlayer_Completion;

            _canStartPlaying = false;
            _isDisposed = false;
        }

        void MediaPlayer_Prepared(object sender, EventArgs e)
        {
            // Rewinds each time preparation finishes, including the re-preparation that Stop
            // starts.
            _mediaPlayer?.SeekTo(0);
            _canStartPlaying = true;
            OnCurrentTrackReady?.Invoke(this, CurrentTrackPath);
        }

        void MediaPlayer_Completion(object sender, EventArgs e)
        {
            // Only a track that was playing counts as ended; Play then stays blocked until
            // SetCurrentTrackPath or Stop prepares the track again.
            if (_playerState == MediaPlayerState.Playing)
            {
                _playerState = MediaPlayerState.Stopped;
                _canStartPlaying = false;
                OnCurrentTrackEnded?.Invoke(this, null);
            }
        }
        #endregion

        public void SetCurrentTrackPath(string path)
        {
            // A disposed instance is rebuilt here, so the same object can be used again after
            // Dispose.
            if (_isDisposed)
                InitializeMediaPlayer();

            _canStartPlaying = false;
            _currentTrackPath = path;

            var fileInfo = new FileInfo(CurrentTrackPath);
            // Reset returns the player to the idle state that SetDataSource requires, even when a
            // track was already loaded.
            _mediaPlayer?.Reset();
            if (fileInfo.Exists)
            {
                _mediaPlayer?.SetDataSource(CurrentTrackPath);
            }
            else
            {
                // With no file at the resolved path, a bundled raw resource plays instead, read
                // through a descriptor with its offset and length inside the package.
                var assetDescriptor = DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(
                                    Resource.Raw.MetronomeClick_Woodblock);
                _mediaPlayer?.SetDataSource(assetDescriptor.FileDescriptor, assetDescriptor.StartOffset, assetDescriptor.Length);
            }
                        
            // Preparation ends in MediaPlayer_Prepared, which makes the track playable.
            _mediaPlayer?.PrepareAsync();
        }

        void SetCurrentPlaybackSpeed()
        {
            var speed = Convert.ToSingle(_playbackSpeed);
            // PlaybackParams needs API level 23; on older devices the speed is stored but never
            // applied.
            if (!_isDisposed && _mediaPlayer != null && (int)Build.VERSION.SdkInt >= 23)
            {
                 var playbackParams = _mediaPlayer.PlaybackParams;
                playbackParams.SetSpeed(speed);
                 _mediaPlayer.PlaybackParams = playbackParams;
            }
        }

        public void Pause()
        {
            _mediaPlayer?.Pause();
            // The state becomes Paused even when no native player exists.
            _playerState = MediaPlayerState.Paused;
        }

        public void Play()
        {
            // Calls made before preparation completes are ignored, not queued.
            if (_canStartPlaying)
            {
                SetCurrentPlaybackSpeed();
                _mediaPlayer?.Start();
                _playerState = MediaPlayerState.Playing;
            }
        }

        public void Stop()
        {
            _mediaPlayer?.Stop();
            _canStartPlaying = false;
            _playerState = MediaPlayerState.Stopped;
            // A stopped MediaPlayer must be prepared again before it can start, so preparation
            // restarts at once and Prepared re-enables Play.
            _mediaPlayer?.PrepareAsync();
        }

        public void Dispose()
        {
            _mediaPlayer?.Stop();
            _canStartPlaying = false;
            _playerState = MediaPlayerState.Stopped;

            if (_mediaPlayer != null)
            {
                // Handlers come off before Reset and Release, so the released player raises
                // nothing into this object.
                _mediaPlayer.Prepared -= MediaPlayer_Prepared;
                _mediaPlayer.Completion -= MediaPlayer_Completion;

                _mediaPlayer.Reset();
                _mediaPlayer.Release();
            }
            _isDisposed = true;
            _mediaPlayer = null;
        }
    }
}
