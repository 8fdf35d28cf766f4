// Stand-in for the Android host: the Android.Util types the Android parts call.
namespace Android.Util
{
    /// <summary>
    /// A 1080x1920 phone screen at density 2.625 (420 dpi).
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;
    }
}
