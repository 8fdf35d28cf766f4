/*
 * Formats a whole number of seconds for display: 99999 or more shows as an infinity sign,
 * otherwise it is returned as an int or, when the parameter asks, as minutes and seconds.
 * ConvertBack always throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Welrazo.Converters
{
    public class IntSecondsToTimeStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // System.Convert.ToInt32 turns null into 0 and throws on text that isn't a number.
            var time = System.Convert.ToInt32(value);

            if (time >= 99999)
            {
                return "∞";
            }
            else
            {
                var showAsTime = false;
                var label = parameter as Label;
                // The flag is read first from a Label parameter's Text, then from the parameter's
                // own string form, so either a Label or a literal "True" switches on the time
                // form.
                if ((label != null && bool.TryParse(label.Text, out showAsTime) || bool.TryParse(parameter?.ToString(), out showAsTime)) && showAsTime)
                {
                    TimeSpan timeSpan = TimeSpan.FromSeconds(time);
                    // Hours are folded into the minutes. For example, 3725 s is 1 h 2 min 5 s and
                    // shows as "62:05".
                    return $"{(int)timeSpan.TotalMinutes:00}:{timeSpan.Seconds:00}";
                }
                else
                {
                    return time;
                }
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("IntSecondsToTimeStringConverter.ConvertBack");
        }
    }
}
