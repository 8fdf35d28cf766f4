using System;
using System.Globalization;
using Xamarin.Forms;

namespace FormsHelper.Converters
{
    /// <summary>
    /// Shows a TimeSpan as hours:minutes:seconds, the hours not wrapping at a day. For example,
    /// 26 h 5 min 3 s shows as "26:05:03".
    /// </summary>
    public class TimeSpanToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var timeSpan = (TimeSpan)value;

            return string.Format("{0:00}:{1:00}:{2:00}", Math.Floor(timeSpan.TotalHours), timeSpan.Minutes, timeSpan.Seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("TimeSpanToTimeStringConverter.ConvertBack");
        }
    }
}
