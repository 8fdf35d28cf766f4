/*
 * Holds one recording mode with frame rate and size, and scores and labels it.
 */
namespace Shared.CameraControl.Models
{
    public class CameraRecordingParamModel
    {
        public int FrameRate { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int CalculateFormalQualityEvaluation()
        {
            // Frame rates below 2 count as 1, so 1920 x 1080 at 0 FPS scores 2073600 and at 30 FPS
            // scores 62208000.
            return (FrameRate > 1 ? FrameRate : 1) * Width * Height;
        }

        public override string ToString()
        {
            // A non-positive frame rate drops the FPS suffix, giving e.g. "640 x 480".
            if (FrameRate > 0)
            {
                return string.Format("{0} x {1} ({2} FPS)", Width, Height, FrameRate);
            }
            else
            {
                return string.Format("{0} x {1}", Width, Height);
            }
        }
    }
}
