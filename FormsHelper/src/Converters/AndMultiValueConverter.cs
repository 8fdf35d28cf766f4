using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace FormsHelper.Converters
{
    /// <summary>
    /// True only when every bound value is true; a value that is not a bool counts as false.
    /// </summary>
    public class AndMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(value => value is bool boolValue && boolValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("AndMultiValueConverter.ConvertBack");
        }
    }
}
