/*
 * Turns a hardware key binding's stored key name into display text, adding long-press or
 * short-press wording taken from the binding's view model. ConvertBack always throws, so bindings
 * using it must be one-way.
 */
using System;
using System.Globalization;
using Welrazo.Strings;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;

namespace Welrazo.Converters
{
    public class HardwareKeycodeToReadableKeycode : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The Label passed as the parameter supplies the binding view model; a non-string
            // value, other parameter or other context returns value unchanged.
            if (value is string s && parameter is Label label && label.BindingContext is HardwareKeyboardKeyBindingViewModel binding)
            {
                if (string.IsNullOrEmpty(s))
                {
                    return AppResources.HardwareActionKeycodeNone;
                }

                // The press-or-hold prompt is returned as is, with no long or short wording.
                if (s != AppResources.PressOrHoldButton)
                {
                    if (binding.IsLongPress)
                    {
                        return string.Format(AppResources.KeyLong, s);
                    }
                    else
                    {
                        return string.Format(AppResources.KeyShort, s);
                    }
                }
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("HardwareKeycodeToReadableKeycode.ConvertBack");
        }
    }
}
