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

            // Java locales use underscores, as in en_US, while CultureInfo expects en-US, so the
            // separator is swapped.
            return new CultureInfo(locale.ToString().Replace("_", "-"));
        }

        public string GetCountryCode()
        {
            // Falls back to "*" only when no default locale is available; an empty country string
            // is passed through unchanged.
            return Locale.Default?.Country ?? UnknownCountryCode;
        }
    }
}
