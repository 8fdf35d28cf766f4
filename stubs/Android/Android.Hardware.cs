// Stand-in for the Android host: the old camera API the Android parts call, with one back
// camera and a few preview and video sizes.
using System;
using System.Collections.Generic;
using Android.Views;

namespace Android.Hardware
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1
    }

    public class Camera : Java.Lang.Object
    {
        private Parameters _parameters = new Parameters();

        private Camera()
        {
        }

        public static int NumberOfCameras => 1;

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
        {
            CheckId(cameraId);
            cameraInfo.Facing = CameraFacing.Back;
        }

        public static Camera Open(int cameraId)
        {
            CheckId(cameraId);
            return new Camera();
        }

        public Parameters GetParameters()
        {
            return _parameters.Copy();
        }

        public void SetParameters(Parameters parameters)
        {
            // Any values are accepted and stored here, whereas Android's setParameters throws a
            // RuntimeException when a value is not supported.
            _parameters = parameters.Copy();
        }

        public void SetPreviewDisplay(ISurfaceHolder holder)
        {
        }

        public void SetDisplayOrientation(int degrees)
        {
        }

        public void StartPreview()
        {
        }

        public void StopPreview()
        {
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public void Release()
        {
        }

        private static void CheckId(int cameraId)
        {
            if (cameraId < 0 || cameraId >= NumberOfCameras)
            {
                // Android reports an unknown camera id with a RuntimeException rather than an
                // ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException(nameof(cameraId), "Unknown camera " + cameraId);
            }
        }

        public class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing { get; set; }
        }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }

            public int Height { get; }
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FocusModeAuto = "auto";
            public const string FocusModeContinuousVideo = "continuous-video";
            public const string FocusModeFixed = "fixed";
            public const string FocusModeInfinity = "infinity";

            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };

            public IList<Size> SupportedVideoSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };

            public IList<int[]> SupportedPreviewFpsRange { get; } = new List<int[]> { new[] { 15000, 30000 }, new[] { 30000, 30000 } };

            public IList<int> SupportedPreviewFrameRates { get; } = new List<int> { 15, 30 };

            public IList<string> SupportedFocusModes { get; } = new List<string> { FocusModeAuto, FocusModeContinuousVideo, FocusModeFixed, FocusModeInfinity };

            public string FocusMode { get; set; } = FocusModeAuto;

            public bool VideoStabilization { get; set; }

            public int ExposureCompensation { get; set; }

            public int MinExposureCompensation => -12;

            public int MaxExposureCompensation => 12;

            public int[] PreviewFpsRange { get; private set; } = { 30000, 30000 };

            public Size PreviewSize { get; private set; } = new Size(1920, 1080);

            public bool RecordingHint { get; private set; }

            public void SetPreviewFpsRange(int min, int max)
            {
                PreviewFpsRange = new[] { min, max };
            }

            public void SetPreviewSize(int width, int height)
            {
                PreviewSize = new Size(width, height);
            }

            public void SetRecordingHint(bool hint)
            {
                RecordingHint = hint;
            }

            internal Parameters Copy()
            {
                return (Parameters)MemberwiseClone();
            }
        }
    }
}
