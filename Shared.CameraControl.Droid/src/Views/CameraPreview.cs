/*
 * Shows a live Android camera preview inside a custom view group, or a centered text label when
 * recording is audio only. In audio-video mode the constructor adds a SurfaceView and registers
 * this object for its surface callbacks. Once a camera is assigned, its supported preview sizes
 * are read, and each measure pass picks the size closest to the view's height at a matching aspect
 * ratio. When the surface changes and no recording is running, the preview is stopped,
 * reconfigured and restarted. The public IsPreviewing and IsRecording flags decide whether that
 * restart happens.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Shared.CameraControl.Droid.Enums;
using Shared.CameraControl.Enums;
using Math = System.Math;

namespace Shared.CameraControl.Droid.Views
{
    public sealed class CameraPreview : ViewGroup, ISurfaceHolderCallback
    {
        private readonly Context _context;
        /// <summary>
        /// Set only in audio-only mode. In audio-video mode the constructor leaves it null, and
        /// OnLayout skips it.
        /// </summary>
        private readonly TextView audioOnlyTextView;
        /// <summary>
        /// Set only in audio-video mode. Its holder supplies the Surface and Holder properties and
        /// the surface callbacks.
        /// </summary>
        private readonly SurfaceView surfaceView;
        private ISurfaceHolder holder;

        private Android.Hardware.Camera.Size previewSize;
        /// <summary>
        /// Cached from the camera when Camera is assigned. OnMeasure and SurfaceChanged read it to
        /// choose previewSize.
        /// </summary>
        private IList<Android.Hardware.Camera.Size> supportedPreviewSizes;
        private Android.Hardware.Camera camera;

        /// <summary>
        /// Forced to Normal in audio-only mode. RefreshStartCameraPreview maps Normal to an
        /// exposure compensation of 0.
        /// </summary>
        private RecordingExposureCompensation recordingExposureCompensation;
        private readonly PreferredFocusMode preferredFocusMode;

        /// <summary>
        /// Used only to read the display rotation when the preview restarts. It is null in
        /// audio-only mode.
        /// </summary>
        private readonly IWindowManager windowManager;

        public bool IsPreviewing { get; set; }
        public bool IsRecording { get; set; }

        /// <summary>
        /// Assigning a camera reads its supported preview sizes and requests a layout, so OnMeasure
        /// computes previewSize. Assigning null keeps the previously cached sizes.
        /// </summary>
        public Android.Hardware.Camera Camera
        {
            get
            {
                return camera;
            }
            set
            {
                camera = value;
                if (camera != null)
                {
                    supportedPreviewSizes = Camera.GetParameters().SupportedPreviewSizes;
                    RequestLayout();
                }
            }
        }

        /// <summary>
        /// Reads through holder, which is only set in audio-video mode.
        /// </summary>
        public Surface Surface
        {
            get { return holder.Surface; }
        }

        public ISurfaceHolder Holder
        {
            get { return holder; }
        }

        /// <summary>
        /// The recording type picks one of two child setups. AudioVideo gets a SurfaceView with
        /// surface callbacks and the focus and exposure settings. Any other type gets a centered
        /// TextView and no surface.
        /// </summary>
        public CameraPreview(Context context,
            RecordingType recordingType,
            string audioOnlyViewText,
            PreferredFocusMode focusMode,
            RecordingExposureCompensation videoExposureCompensation) : base(context)
        {
            _context = context;
            if (recordingType == RecordingType.AudioVideo)
            {
                surfaceView = new SurfaceView(context);
                AddView(surfaceView);

                windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

                IsPreviewing = false;
                holder = surfaceView.Holder;
                holder.AddCallback(this);

                audioOnlyTextView = null;
                preferredFocusMode = focusMode;
                recordingExposureCompensation = videoExposureCompensation;
            }
            else
            {
                audioOnlyTextView = new TextView(_context);
                audioOnlyTextView.Text = audioOnlyViewText;
                audioOnlyTextView.Gravity = GravityFlags.Center;
                AddView(audioOnlyTextView);

                surfaceView = null;
                windowManager = null;
                holder = null;
                recordingExposureCompensation = RecordingExposureCompensation.Normal;
            }
        }

        /// <summary>
        /// The view takes whatever size its parent allows. That size becomes the target for the
        /// preview size whenever supported sizes are known.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            int height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);
            SetMeasuredDimension(width, height);

            if (supportedPreviewSizes != null)
            {
                previewSize = GetOptimalPreviewSize(supportedPreviewSizes, width, height);
            }
        }

        /// <summary>
        /// Both children are stretched to fill this view exactly. Only the child that the
        /// constructor created is laid out.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            if (surfaceView != null)
            {
                surfaceView.Measure(width, height);
                surfaceView.Layout(0, 0, r - l, b - t);
            }

            if (audioOnlyTextView != null)
            {
                audioOnlyTextView.Measure(width, height);
                audioOnlyTextView.Layout(0, 0, r - l, b - t);
            }
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
        }

        /// <summary>
        /// Stops the preview when the surface goes away. Errors from StopPreview are ignored, and
        /// the finally block still clears IsPreviewing.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            if (Camera != null)
            {
                try
                {
                    Camera.StopPreview();
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsPreviewing = false;
                }
            }
        }

        /// <summary>
        /// Attaches the camera to the new surface. It then restarts the preview only when nothing
        /// is recording and either a preview is already running or a camera is set. Any exception,
        /// including one from the restart, is caught and ignored here.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
            try
            {
                if (Camera != null)
                {
                    Camera.SetPreviewDisplay(holder);
                }

                if ((IsPreviewing && !IsRecording) || (!IsPreviewing && !IsRecording && Camera != null))
                {
                    // Recomputes previewSize from the surface's own width and height, not from the
                    // measured view size.
                    previewSize = GetOptimalPreviewSize(supportedPreviewSizes, width, height);

                    RefreshStartCameraPreview();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Needs a camera, a non-null previewSize and the window manager, which only the
        /// audio-video constructor path provides. The preview is stopped first so the parameters
        /// can be changed. They are applied with SetParameters just before StartPreview, and
        /// IsPreviewing becomes true only after that call returns.
        /// </summary>
        public void RefreshStartCameraPreview()
        {
            Camera.StopPreview();
            IsPreviewing = false;

            var parameters = Camera.GetParameters();
            int[] maxSupportedFpsRange = FindMaxSupportedFpsRange(parameters.SupportedPreviewFpsRange);
            string focusMode = FindBestSupportedFocusMode(parameters.SupportedFocusModes,
                parameters.FocusMode, preferredFocusMode);

            parameters.FocusMode = focusMode;
            parameters.VideoStabilization = false;
            // The medium steps take half of the camera's range and truncate toward zero. For
            // example, a minimum of -3 gives (int)(-1.5) = -1, and a maximum of 12 gives 6.
            parameters.ExposureCompensation = recordingExposureCompensation switch
            {
                RecordingExposureCompensation.NegativeMax => parameters.MinExposureCompensation,
                RecordingExposureCompensation.NegativeMedium => (int)(parameters.MinExposureCompensation * 0.5),
                RecordingExposureCompensation.PositiveMedium => (int)(parameters.MaxExposureCompensation * 0.5),
                RecordingExposureCompensation.PositiveMax => parameters.MaxExposureCompensation,
                _ => 0
            };
            parameters.SetPreviewFpsRange(maxSupportedFpsRange[0], maxSupportedFpsRange[1]);
            parameters.SetRecordingHint(true);
            parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
            RequestLayout();

            // Picks the preview rotation in degrees from the current display rotation: 0 gives 90,
            // 90 gives 0, 180 gives 90 and 270 gives 180.
            switch (windowManager.DefaultDisplay.Rotation)
            {
                case SurfaceOrientation.Rotation0:
                    camera.SetDisplayOrientation(90);
                    break;
                case SurfaceOrientation.Rotation90:
                    camera.SetDisplayOrientation(0);
                    break;
                case SurfaceOrientation.Rotation180:
                    camera.SetDisplayOrientation(90);
                    break;
                case SurfaceOrientation.Rotation270:
                    camera.SetDisplayOrientation(180);
                    break;
            }

            Camera.SetParameters(parameters);
            Camera.StartPreview();
            IsPreviewing = true;
        }

        private int[] FindMaxSupportedFpsRange(IList<int[]> supportedPreviewFpsRange)
        {
            int low = 0;
            int high = 0;
            foreach (var entry in supportedPreviewFpsRange)
            {
                // Each Android fps range is {low, high}, in frames per second times 1000. An entry
                // replaces the current pair when either of its values is larger, so the result
                // depends on list order. An empty list returns {0, 0}.
                if (entry[0] > low || entry[1] > high)
                {
                    low = entry[0];
                    high = entry[1];
                }
            }

            return new[] { low, high };
        }

        /// <summary>
        /// Maps the preferred mode to an Android focus mode string. It keeps that mode only if the
        /// camera lists it as supported; otherwise it returns the camera's current mode. Unknown
        /// preferences also fall back to the current mode.
        /// </summary>
        private string FindBestSupportedFocusMode(IList<string> supportedFocusModes, string defaultFocusMode,
            PreferredFocusMode preferred)
        {
            string focusMode = preferred switch
            {
                PreferredFocusMode.Continuous => Camera.Parameters.FocusModeContinuousVideo,
                PreferredFocusMode.FocusInfinity => Camera.Parameters.FocusModeInfinity,
                PreferredFocusMode.Fixed => Camera.Parameters.FocusModeFixed,
                PreferredFocusMode.Auto => Camera.Parameters.FocusModeAuto,
                _ => defaultFocusMode
            };

            if (supportedFocusModes.Contains(focusMode))
            {
                return focusMode;
            }

            return defaultFocusMode;
        }

        /// <summary>
        /// First pass: among sizes whose width-to-height ratio is within 0.1 of w/h, it picks the
        /// one whose height is closest to h. For example, with w=1920 and h=1080 (ratio 1.778),
        /// 640x480 (1.333) is skipped and 1920x1080 (difference 0) beats 1280x720 (difference 360).
        /// On ties the earlier size wins, because the comparison is strict.
        /// </summary>
        private Android.Hardware.Camera.Size GetOptimalPreviewSize(IList<Android.Hardware.Camera.Size> sizes, int w, int h)
        {
            double ASPECT_TOLERANCE = 0.1;
            double targetRatio = (double)w / h;
            if (sizes == null)
            {
                return null;
            }

            Android.Hardware.Camera.Size optimalSize = null;
            double minDiff = Double.MaxValue;

            int targetHeight = h;

            foreach (var size in sizes)
            {
                if (Math.Abs(((double)size.Width) / size.Height - targetRatio) > ASPECT_TOLERANCE)
                {
                    continue;
                }

                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            // Second pass, run when no size matched the aspect ratio: height closeness alone
            // decides. An empty list still returns null.
            if (optimalSize == null)
            {
                minDiff = Double.MaxValue;
                foreach (var size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }

            return optimalSize;
        }
    }
}
