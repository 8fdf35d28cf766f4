using System;
using System.Globalization;
using Xamarin.Forms;

namespace Welrazo.Converters.PracticeCharts
{
    /// <summary>
    /// Gives the inverse of a colour (each RGB channel becomes 1 minus itself, alpha is kept), so
    /// text stays readable on a background of the bound colour. Non-colour values pass unchanged.
    /// </summary>
    public class ReverseColorConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is Color color)
            {
                return Reverse(color);
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Reversing twice gives the original colour back.
            return Convert(value, targetType, parameter, culture);
        }

        private static Color Reverse(Color color)
        {
            return new Color(1 - color.R, 1 - color.G, 1 - color.B, color.A);
        }
    }
}
