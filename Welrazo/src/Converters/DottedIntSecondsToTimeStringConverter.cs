using System;
using System.Globalization;
using Xamarin.Forms;

namespace Welrazo.Converters
{
    /// <summary>
    /// Same as IntSecondsToTimeStringConverter, but a plain number gets a trailing dot, so a bar
    /// number 12 shows as "12."; times ("01:23") and "∞" are shown as they are.
    /// </summary>
    public class DottedIntSecondsToTimeStringConverter : IValueConverter
    {
        private static readonly IntSecondsToTimeStringConverter _intSecondsToTimeStringConverter = new IntSecondsToTimeStringConverter();

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var result = _intSecondsToTimeStringConverter.Convert(value, targetType, parameter, culture);

            return result is int number ? $"{number}." : result;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("DottedIntSecondsToTimeStringConverter.ConvertBack");
        }
    }
}
