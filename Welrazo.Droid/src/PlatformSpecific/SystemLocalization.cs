using System.Globalization;
using Welrazo.Interfaces;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.SystemLocalization))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class SystemLocalization : ILocalization
    {
        private const string UnknownCountryCode = "*";

        public CultureInfo GetCurrentLocale()
        {
            var locale = Locale.Default;

            // Java locale strings use underscores, as in en_US, while CultureInfo expects en-US, so
            // the BCP 47 language tag of the locale is used.
            return new CultureInfo(locale.ToLanguageTag());
        }

        public string GetCountryCode()
        {
            // Falls back to "*" only when no default locale is available; an empty country string
            // is passed through unchanged.
            return Locale.Default?.Country ?? UnknownCountryCode;
        }
    }
}
