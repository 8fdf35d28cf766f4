// Stand-in for the Android host: the Java.Util types the Android parts call, over .NET cultures.
using System.Globalization;
using System.Linq;

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; }

        public string Country { get; }

        public static Locale Default => FromCulture(CultureInfo.CurrentCulture);

        public static Locale[] GetAvailableLocales()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(FromCulture).ToArray();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
        }

        /// <summary>
        /// The BCP 47 form, e.g. "en-US"; a locale without a language is "und".
        /// </summary>
        public string ToLanguageTag()
        {
            var language = string.IsNullOrEmpty(Language) ? "und" : Language;
            return string.IsNullOrEmpty(Country) ? language : language + "-" + Country;
        }

        private static Locale FromCulture(CultureInfo culture)
        {
            // A specific culture name is "language-REGION" (e.g. "en-US"); the neutral one has no
            // region.
            var parts = culture.Name.Split('-');
            return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : string.Empty);
        }
    }
}
