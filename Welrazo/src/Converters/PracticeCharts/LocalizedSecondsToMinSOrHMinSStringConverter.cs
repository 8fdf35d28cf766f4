/*
 * Turns a number of seconds into localized duration text through
 * StaticValueConverters.ToMinSOrHMinSString; values whose string form isn't an int are returned
 * unchanged. ConvertBack always throws.
 */
using System;
using System.Globalization;
using Welrazo.Helpers;
using Xamarin.Forms;

namespace Welrazo.Converters.PracticeCharts
{
    public class LocalizedSecondsToMinSOrHMinSStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Parsing the string form accepts both numbers and numeric text such as "90".
            if (int.TryParse(value.ToString(), out int seconds))
            {
                return StaticValueConverters.ToMinSOrHMinSString(seconds);
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("LocalizedSecondsToMinSOrHMinSStringConverter.ConvertBack");
        }
    }
}
