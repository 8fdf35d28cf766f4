// Stand-in for the Android host: the Android.Util types the Android parts call.
using System;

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

        public float ScaledDensity { get; set; } = 2.625f;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }

        /// <summary>
        /// Reads a dimension (px or dp units) into whole pixels.
        /// </summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            var value = data >> 8;
            var isDp = (data & 0xf) == 1;
            return (int)Math.Round(isDp ? value * metrics.Density : value);
        }
    }
}
