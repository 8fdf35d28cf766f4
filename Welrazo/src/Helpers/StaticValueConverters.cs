using System;
using Xamarin.Forms;

namespace Welrazo.Helpers
{
    /// <summary>
    /// This class contains value converters for using in page controls
    /// </summary>
    public static class StaticValueConverters
    {
        /// <summary>
        /// Parsing method: "123 h 12 min 12 s" or "12 min 12 s"
        /// </summary>
        /// <param name="hMinSString">String to parse in format: "123 h 12 min 12 s" or "12 min 12 s"</param>
        /// <returns>Seconds</returns>
        public static int ParseMinSOrHMinSStringToSeconds(string hMinSString)
        {
            // Expects single-space-separated tokens with unit words at odd positions. Example: "1
            // h 02 min 03 s" gives 3723. Any other shape returns 0, and null input throws.
            var splitStrings = hMinSString.Split(new []{' '});
            if (splitStrings.Length == 6)
            {
                bool isHourStringValid = int.TryParse(splitStrings[0], out int hours);
                bool isMinutesStringValid = int.TryParse(splitStrings[2], out int minutes);
                bool isSecondStringValid = int.TryParse(splitStrings[4], out int seconds);
                
                if (isHourStringValid && isMinutesStringValid && isSecondStringValid)
                {
                    return ((hours * 3600) + (minutes * 60) + seconds);
                }
            }
            else if (splitStrings.Length == 4)
            {
                bool isMinutesStringValid = int.TryParse(splitStrings[0], out int minutes);
                bool isSecondStringValid = int.TryParse(splitStrings[2], out int seconds);
                
                if (isMinutesStringValid && isSecondStringValid)
                {
                    return ((minutes * 60) + seconds);
                }
            }

            return 0;
        }
                
        /// <summary>
        /// Converting to string representation: "123 h 12 min 12 s" or "12 min 12 s"
        /// </summary>
        /// <param name="seconds">Seconds</param>
        /// <returns>String in format: "123 h 12 min 12 s" or "12 min 12 s"</returns>
        public static string ToMinSOrHMinSString(int seconds)
        {
            var timeSpan = TimeSpan.FromSeconds(seconds);
            // Under one hour the minutes format is used; from one hour upward hours appear.
            // Example: 3723 gives "1 h 02 min 03 s".
            if (timeSpan.TotalMinutes < 60)
            {
                return string.Format("{0:00} min {1:00} s",
                    Math.Floor(timeSpan.TotalMinutes),
                    timeSpan.Seconds);
            }

            return string.Format("{0:0} h {1:00} min {2:00} s",
                Math.Floor(timeSpan.TotalHours),
                timeSpan.Minutes,
                timeSpan.Seconds);
        }
    }
}
