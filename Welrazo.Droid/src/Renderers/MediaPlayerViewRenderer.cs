/*
 * Plays video or audio for a MediaPlayerView inside a SurfaceView and keeps the shared view's
 * IsPlaying, PlayerPosition, RecordLength and PlaybackSpeed in step with an Android MediaPlayer.
 * When an element is attached, the renderer subscribes to MessagingCenter commands for play/pause,
 * seeking, skipping and speed, builds an optional tree URI and creates the surface layout. The
 * player is created only once the surface exists. SurfaceCreated opens the media from MediaStore
 * or from a folder listing. The Prepared callback then starts playback, fits the surface to the
 * video and starts a polling task. Destroying the surface, detaching the element or disposing the
 * renderer tears the player down through ClearResources.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.CustomRenderers.Droid.AndroidOverrides;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.DocumentFile.Provider;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Welrazo.Droid.Renderers;
using Welrazo.Views;
using FormsHelper.Mvvm;

[assembly: ExportRenderer(typeof(MediaPlayerView), typeof(MediaPlayerViewRenderer))]
namespace Welrazo.Droid.Renderers
{
    public class MediaPlayerViewRenderer:
        ViewRenderer<MediaPlayerView, Android.Widget.RelativeLayout>,
        ISurfaceHolderCallback
    {
        #region Fields
        Context                     _context; 
        /// <summary>
        /// Tree URI built from the shared view's URI parts, or null when none is given; null
        /// selects the MediaStore or DCIM lookup in InitializeMediaPlayer.
        /// </summary>
        Android.Net.Uri             _mediaRootDirectory; 
                                    
        Android.Widget.RelativeLayout _layoutRoot; 
        SurfaceViewWithSizeChanged  _surfaceView; 
        ISurfaceHolder              _surfaceHolder; 
                                    
        MediaPlayerView             _crossPlatformView; 
        MediaPlayer                 _mediaPlayer; 
                                    
        /// <summary>
        /// Drives the position polling loop and the play/pause toggle; it is set through IsPlaying
        /// so the shared view sees each change.
        /// </summary>
        bool                        _isPlaying; 
        /// <summary>
        /// Set by SurfaceChanged and cleared when the surface is destroyed; size-change events are
        /// ignored until it is set.
        /// </summary>
        bool                        _isSurfaceReady; 
        #endregion

        #region Properties
        /// <summary>
        /// Whole seconds by integer division of the millisecond position; 0 when there is no
        /// player.
        /// </summary>
        public int PlayerCurrentPositionSeconds =>
            (_mediaPlayer?.CurrentPosition ?? 0) / 1000;

        public int RecordLengthSeconds =>
            (_mediaPlayer?.Duration ?? 0) / 1000;

        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                _isPlaying = value;
                if (_crossPlatformView != null)
                    _crossPlatformView.IsPlaying = value;
            }
        }
        #endregion

        #region Ctor
        public MediaPlayerViewRenderer(Context context) 
            : base(context) 
        { 
            _context = context;
        }
        #endregion

        protected override void OnElementChanged(
        ElementChangedEventArgs<MediaPlayerView> e)
        {
            base.OnElementChanged(e);

            // The outgoing element's subscriptions are removed and its player released before the
            // new element is wired up, so messages are not handled on behalf of a detached view.
            if (e.OldElement != null)
            {
                MessagingCenter.Unsubscribe<Page>(this, 
                    "OnMediaPlayerPageAppearing");

                MessagingCenter.Unsubscribe<ViewModelBase, int>(this, 
                    "OnMediaPlayerRewind");

                MessagingCenter.Unsubscribe<ViewModelBase, int>(this, 
                    "OnMediaPlayerForward");

                MessagingCenter.Unsubscribe<ViewModelBase, int>(this, 
                    "OnMediaPlayerSeek");

                MessagingCenter.Unsubscribe<ViewModelBase>(this, 
                    "OnMediaPlayerPlayStop");

                MessagingCenter.Unsubscribe<ViewModelBase, double>(this, 
                    "OnMediaPlayerDecreasePlaybackSpeed");

                MessagingCenter.Unsubscribe<ViewModelBase, double>(this, 
                    "OnMediaPlayerIncreasePlaybackSpeed");

                ClearResources();
            }

            if (e.NewElement != null)
            {
                MessagingCenter.Subscribe<Page>(
                    this, "OnMediaPlayerPageAppearing",
                    OnMediaPlayerPageAppearing);

                MessagingCenter.Subscribe<ViewModelBase, int>(
                    this, "OnMediaPlayerRewind",
                    OnMediaPlayerRewind);

                MessagingCenter.Subscribe<ViewModelBase, int>(
                    this, "OnMediaPlayerForward",
                    OnMediaPlayerForward);

                MessagingCenter.Subscribe<ViewModelBase, int>(
                    this, "OnMediaPlayerSeek",
                    OnMediaPlayerSeek);

                MessagingCenter.Subscribe<ViewModelBase>(
                    this, "OnMediaPlayerPlayStop",
                    OnMediaPlayerPlayStop);

                MessagingCenter.Subscribe<ViewModelBase, double>(
                    this, "OnMediaPlayerDecreasePlaybackSpeed",
                    OnMediaPlayerDecreasePlaybackSpeed);

                MessagingCenter.Subscribe<ViewModelBase, double>(
                    this, "OnMediaPlayerIncreasePlaybackSpeed",
                    OnMediaPlayerIncreasePlaybackSpeed);

                // A new element starts without a ready surface; SurfaceChanged sets this once the
                // new surface has a size.
                _isSurfaceReady = false;

                _crossPlatformView = e.NewElement;
                // Computed before the surface exists because InitializeMediaPlayer, called from
                // SurfaceCreated, reads it.
                _mediaRootDirectory = CreateUri(_crossPlatformView);

                CreateViews();

                // No player exists yet; it is created from the SurfaceCreated callback once
                // Android has built the surface.
                SetNativeControl(_layoutRoot);
            }
        }

        #region Views handling
        void CreateViews()
        {
            // Creates a surface view which will host a video.
            _surfaceView = new SurfaceViewWithSizeChanged(_context);
            _surfaceHolder = _surfaceView.Holder;
            // Registers this renderer for SurfaceCreated, SurfaceChanged and SurfaceDestroyed,
            // which control the player's lifetime.
            _surfaceHolder.AddCallback(this);
            _surfaceHolder.SetFixedSize(176, 144);

            // Create a layout which will contain the surface view.
            _layoutRoot = new Android.Widget.RelativeLayout(_context);
            _layoutRoot.SetGravity(GravityFlags.Center);
            _layoutRoot.LayoutParameters = new ViewGroup.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            // A tap anywhere on the layout goes to the shared view's ViewTappedCommand.
            _layoutRoot.Click += LayoutRoot_Click;

            _layoutRoot.AddView(_surfaceView);

            _surfaceView.OnSurfaceSizeChanged += SurfaceView_OnSurfaceSizeChanged;
        }
        #endregion

        #region Media player
        void InitializeMediaPlayer()
        {
            try
            {
                _mediaPlayer = new MediaPlayer();
                _mediaPlayer.SetVolume(100, 100);

                _mediaPlayer.Prepared += MediaPlayer_Prepared;
                _mediaPlayer.Completion += MediaPlayer_Completion;
                _mediaPlayer.Error += MediaPlayer_Error;

                // On API 29 and later, when there is no tree URI, a MediaStore id selects the
                // media directly: IsAudioFile picks the audio or video collection and the id is
                // appended, e.g. id 42 gives that collection's URI ending in /42.
                if ((int)Build.VERSION.SdkInt >= 29 &&
                    _mediaRootDirectory == null &&
                    _crossPlatformView.MediaFileId != null)
                {
                    Android.Net.Uri contentUri = null;
                    if (_crossPlatformView.IsAudioFile)
                    {
                        contentUri = ContentUris.WithAppendedId(
                            MediaStore.Audio.Media.ExternalContentUri, (long)_crossPlatformView.MediaFileId);
                    }
                    else
                    {
                        contentUri = ContentUris.WithAppendedId(
                            MediaStore.Video.Media.ExternalContentUri, (long)_crossPlatformView.MediaFileId);
                    }
                    _mediaPlayer.Reset();
                    _mediaPlayer.SetDataSource(_context, contentUri);
                    _mediaPlayer.PrepareAsync();
                }
                else
                {
                    // Otherwise the file is found by name, either in the tree URI folder or in a
                    // DCIM subfolder named after the app, which is created when missing.
                    DocumentFile rootDir = null;
                    if (_mediaRootDirectory == null)
                    {
                        var dcimPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;
                        var appName = GetApplicationName(_context);
                        var path = System.IO.Path.Combine(dcimPath, appName);

                        var dir = new Java.IO.File(path);
                        if (!dir.Exists())
                            dir.Mkdir();

                        rootDir = DocumentFile.FromFile(dir);
                    }
                    else
                    {
                        rootDir = DocumentFile.FromTreeUri(_context, _mediaRootDirectory);
                    }

                    // Only the first entry whose name matches exactly is used; with no match the
                    // URI passed on is null.
                    var mediaFile = rootDir.ListFiles().FirstOrDefault(f => f.Name == _crossPlatformView.MediaFileName);
                    _mediaPlayer.Reset();
                    _mediaPlayer.SetDataSource(_context, mediaFile?.Uri);
                    _mediaPlayer.PrepareAsync();
                }
            }
            catch (Exception)
            {
                // Any exception while creating the player or locating and opening the media is
                // reported through InitializationErrorCommand instead of propagating.
                _crossPlatformView?.InitializationErrorCommand?.Execute(null);
            }
        }

        void OnMediaPlayerPageAppearing(Page obj)
        {
            try
            {
                // Rebuilds the surface and layout when the page appears again; the new surface's
                // SurfaceCreated callback opens a fresh player, and exceptions are caught and
                // ignored.
                CreateViews();
                SetNativeControl(_layoutRoot);
            }
            catch (Exception ex) { }
        }

        void MediaPlayer_Prepared(object sender, EventArgs e)
        {
            // Playback starts as soon as preparation finishes. The shared view gets the length in
            // whole seconds and its speed reset to 1, which later speed steps build on.
            _crossPlatformView.RecordLength = RecordLengthSeconds;
            _crossPlatformView.PlaybackSpeed = 1;

            _mediaPlayer.Start();
            IsPlaying = true;

            // The surface is fitted here because the video size is known only after preparation.
            if (_mediaPlayer != null)
                SetFitToFillAspectRatio();

            // Polling starts only after IsPlaying is true, since the loop exits as soon as it
            // reads false.
            StartCurrentPositionCounterTask();
        }

        void MediaPlayer_Completion(object sender, EventArgs e)
        {
            // Rewinds and reports position 0, so the next play/pause message restarts from the
            // beginning.
            _mediaPlayer?.SeekTo(0);
            _crossPlatformView.PlayerPosition = 0;
            IsPlaying = false;
        }

        void MediaPlayer_Error(object sender, MediaPlayer.ErrorEventArgs e)
        {
            // Playback errors run the same command as setup failures.
            _crossPlatformView?.InitializationErrorCommand?.Execute(null);
        }

        void OnMediaPlayerRewind(ViewModelBase obj, int amountSeconds)
        {
            // Clamps at the start: at 7 s a 10 s rewind gives 0, and at 30 s it gives 20. The
            // shared position is also written here, because the polling loop runs only while
            // playing.
            var placeToSeek = 0;
            var currentPosition = PlayerCurrentPositionSeconds;
            if (currentPosition > amountSeconds)
                placeToSeek = currentPosition - amountSeconds;
            else
                placeToSeek = 0;

            _mediaPlayer?.SeekTo(placeToSeek * 1000);
            _crossPlatformView.PlayerPosition = placeToSeek;
        }

        void OnMediaPlayerForward(ViewModelBase obj, int amountSeconds)
        {
            var currentPosition = PlayerCurrentPositionSeconds;
            // Skips only when a whole step fits before the end: with a 60 s record and a 10 s
            // step, 45 s moves to 55 s while 52 s stays put.
            if (currentPosition < RecordLengthSeconds - amountSeconds)
            {
                var placeToSeek = currentPosition + amountSeconds;
                _mediaPlayer?.SeekTo(placeToSeek * 1000);
                _crossPlatformView.PlayerPosition = placeToSeek;
            }
        }

        void OnMediaPlayerSeek(ViewModelBase obj, int placeToSeek)
        {
            // Unlike rewind and forward, this does not write the shared position; the polling loop
            // picks up the new place while playing.
            _mediaPlayer?.SeekTo(placeToSeek * 1000);
        }

        void OnMediaPlayerPlayStop(ViewModelBase obj)
        {
            if (IsPlaying)
            {
                _mediaPlayer?.Pause();
                // Clearing IsPlaying ends the running polling loop on its next pass.
                IsPlaying = false;
            }
            else
            {
                // Because default playback speed should be available to manually change
                if ((int)Build.VERSION.SdkInt >= 23)
                    SetCurrentPlaybackSpeed();

                _mediaPlayer?.Start();
                IsPlaying = true;

                // Each resume needs a new polling loop because the previous one ended at pause.
                StartCurrentPositionCounterTask();
            }
        }

        void OnMediaPlayerDecreasePlaybackSpeed(ViewModelBase obj, double amount)
        {
            // Speed steps apply only while playing on API 23 or later; otherwise the speed stays
            // unchanged and the shared view's error command runs.
            if (IsPlaying && (int)Build.VERSION.SdkInt >= 23)
            {
                // The step is stored on the shared view first, e.g. 1.0 minus 0.25 gives 0.75, and
                // SetCurrentPlaybackSpeed then reads it from there.
                _crossPlatformView.PlaybackSpeed -= amount;
                SetCurrentPlaybackSpeed();
                return;
            }
            _crossPlatformView?.PlaybackSpeedUnavailableErrorCommand?.Execute(null);
        }

        void OnMediaPlayerIncreasePlaybackSpeed(ViewModelBase obj, double amount)
        {
            if (IsPlaying && (int)Build.VERSION.SdkInt >= 23)
            {
                _crossPlatformView.PlaybackSpeed += amount;
                SetCurrentPlaybackSpeed();
                return;
            }
            _crossPlatformView?.PlaybackSpeedUnavailableErrorCommand?.Execute(null);
        }

        void LayoutRoot_Click(object sender, EventArgs e)
        {
            _crossPlatformView?.ViewTappedCommand?.Execute(null);
        }

        void SetCurrentPlaybackSpeed()
        {
            // The shared view holds the speed, narrowed here to float for PlaybackParams; every
            // caller checks for API 23 first, since PlaybackParams does not exist below it.
            var speed = Convert.ToSingle(_crossPlatformView.PlaybackSpeed);
            if (_mediaPlayer != null)
            {
                 var playbackParams = _mediaPlayer.PlaybackParams;
                playbackParams.SetSpeed(speed);
                 _mediaPlayer.PlaybackParams = playbackParams;
            }
        }

        /// <summary>
        /// This code is adapted from 
        /// https://stackoverflow.com/questions/19639887/setting-aspect-ratio-for-surfaceview
        /// </summary>
        void SetFitToFillAspectRatio()
        {
            try
            {
                // Fits the whole video on screen and keeps its aspect ratio: the limiting side
                // fills the screen and the other side is scaled.
                ViewGroup.LayoutParams lp = _surfaceView.LayoutParameters;
                if (_mediaPlayer != null && _mediaPlayer.VideoHeight > 0 && _mediaPlayer.VideoWidth > 0)
                {
                    int videoWidth = _mediaPlayer.VideoWidth;
                    int videoHeight = _mediaPlayer.VideoHeight;
                    Android.Graphics.Point screenSize = new Android.Graphics.Point();

                    // The context is cast to Activity to read the display size; exceptions in this
                    // method are caught and ignored.
                    Activity activity = (Activity)_context;
                    activity.WindowManager.DefaultDisplay.GetSize(screenSize);

                    double videoAspectRatio = (double)videoWidth / videoHeight;
                    double screenAspectRatio = (double)screenSize.X / screenSize.Y;

                    // Adjusting scale factors
                    if (videoAspectRatio < screenAspectRatio)
                    {
                        // A video narrower than the screen fills the height, e.g. a 720x1280 video
                        // on a 1920x1080 screen gives height 1080 and width 1080 * 0.5625 = 607.
                        lp.Height = screenSize.Y;
                        lp.Width = (int)(screenSize.Y * videoAspectRatio);
                    }
                    else
                    {
                        // Otherwise the width fills, e.g. a 1920x1080 video on a 1080x2340 screen
                        // gives width 1080 and height 1080 / 1.777 = 607.
                        lp.Width = screenSize.X;
                        lp.Height = (int)(screenSize.X * (1 / videoAspectRatio));
                    }
                }
                else
                {
                    // Without video dimensions, as with audio-only media, the surface shrinks to
                    // 1x1.
                    lp.Width = 1;
                    lp.Height = 1;
                }

                _surfaceView.LayoutParameters = lp;
            }
            catch (Exception ex) { }
        }
        #endregion

        #region Helper methods
        Android.Net.Uri CreateUri(MediaPlayerView view)
        {
            // A URI is built only when both the plain and the encoded path are present; otherwise
            // null makes InitializeMediaPlayer find the file another way.
            if (!string.IsNullOrEmpty(view.Path) &&
                !string.IsNullOrEmpty(view.EncodedPath))
            {
                var builder = new Android.Net.Uri.Builder();

                // Uri.Builder keeps the last value set for each part, so the encoded path and
                // encoded authority, set later, replace the plain path and authority.
                builder.Scheme(view.Scheme)
                       .EncodedPath(view.EncodedPath)
                       .Path(view.Path)
                       .Authority(view.Authority)
                       .EncodedAuthority(view.EncodedAuthority)
                       .EncodedFragment(view.EncodedFragment)
                       .EncodedPath(view.EncodedPath);

                return builder.Build();
            }

            return null;
        }
        #endregion

        #region Media player events
        void SurfaceView_OnSurfaceSizeChanged(object sender, EventArgs e)
        {
            // Refits only after SurfaceChanged has run and while a player exists.
            if (_isSurfaceReady && _mediaPlayer != null)
                SetFitToFillAspectRatio();
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // Each new surface gets a new player, which draws onto this renderer's holder.
            InitializeMediaPlayer();
            _mediaPlayer.SetDisplay(_surfaceHolder);
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
        {
            if (_mediaPlayer != null)
                SetFitToFillAspectRatio();

            _isSurfaceReady = true;
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Callbacks are detached before the player is released, so this surface's holder no
            // longer reaches the renderer; OnMediaPlayerPageAppearing builds a new surface to
            // restore playback.
            if (_surfaceHolder != null)
                _surfaceHolder.RemoveCallback(this);

            if (_surfaceView != null)
                _surfaceView.OnSurfaceSizeChanged -= SurfaceView_OnSurfaceSizeChanged;

            _isSurfaceReady = false;
            ClearResources();
        }
        #endregion

        #region Resource managment
        protected override void Dispose(bool disposing)
        {
            // Removes the same seven subscriptions that OnElementChanged removes for an outgoing
            // element, then releases the player.
            base.Dispose(disposing);

            MessagingCenter.Unsubscribe<Page>
                (this, "OnMediaPlayerPageAppearing");

            MessagingCenter.Unsubscribe<ViewModelBase, int>(this,
                "OnMediaPlayerRewind");

            MessagingCenter.Unsubscribe<ViewModelBase, int>(this,
                "OnMediaPlayerForward");

            MessagingCenter.Unsubscribe<ViewModelBase, int>(this,
                "OnMediaPlayerSeek");

            MessagingCenter.Unsubscribe<ViewModelBase>(this,
                "OnMediaPlayerPlayStop");

            MessagingCenter.Unsubscribe<ViewModelBase, double>(this,
                "OnMediaPlayerDecreasePlaybackSpeed");

            MessagingCenter.Unsubscribe<ViewModelBase, double>(this,
                "OnMediaPlayerIncreasePlaybackSpeed");

            ClearResources();
        }

        void ClearResources()
        {
            // Clearing IsPlaying first stops the polling loop and tells the shared view that
            // playback has ended.
            IsPlaying = false;

            if (_surfaceView != null)
                _surfaceView.OnSurfaceSizeChanged -= SurfaceView_OnSurfaceSizeChanged;

            if (_mediaPlayer != null)
            {
                try
                {
                    // Handlers come off before Stop, Reset and Release so the released player
                    // raises nothing here; any failure is ignored and the field is cleared either
                    // way.
                    _mediaPlayer.Prepared -= MediaPlayer_Prepared;
                    _mediaPlayer.Completion -= MediaPlayer_Completion;
                    _mediaPlayer.Error -= MediaPlayer_Error;

                    _mediaPlayer?.SetDisplay(null);
                    _mediaPlayer?.Stop();
                    _mediaPlayer?.Reset();
                    _mediaPlayer?.Release();
                }
                catch (Exception ex) { }
                _mediaPlayer = null;
            }
        }

        void StartCurrentPositionCounterTask()
        {
            // Fire-and-forget loop on the thread pool that copies the position, in whole seconds,
            // to the shared view every 800 ms until IsPlaying reads false.
            _ = Task.Run(async () =>
            {
                while (IsPlaying)
                {
                    _crossPlatformView.PlayerPosition = PlayerCurrentPositionSeconds;
                    await Task.Delay(800);
                }
            });
        }

        string GetApplicationName(Context context)
        {
            var labelText = context.ApplicationInfo.NonLocalizedLabel.ToString();
            // Falls back to the folder name Recordings when the app label is empty.
            if (string.IsNullOrEmpty(labelText))
                return "Recordings";

            return labelText;
        }
        #endregion
    }
}
