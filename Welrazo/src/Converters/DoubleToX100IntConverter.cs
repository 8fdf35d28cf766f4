using System;
using System.Globalization;
using Xamarin.Forms;

namespace Welrazo.Converters
{
    /// <summary>
    /// Shows a double scaled by 100 as a whole number, e.g. 1.25 as 125, so a slider moves in
    /// hundredths; ConvertBack divides by 100 again.
    /// </summary>
    public class DoubleToX100IntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Round(System.Convert.ToDouble(value) * 100);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Round(System.Convert.ToDouble(value)) / 100.0;
        }
    }
}
