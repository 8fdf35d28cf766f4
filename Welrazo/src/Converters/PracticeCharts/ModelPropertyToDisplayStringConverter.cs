/*
 * Maps chart keys to display labels: each Tempo_ key becomes its tempo range followed by the
 * localized bpm word, and the AudioTrack key becomes the localized audio track name. Keys are
 * matched exactly, one after another, and an unknown, empty or non-string value is returned
 * unchanged, so a new bucket needs its own branch here. ConvertBack always throws, so bindings
 * must be one-way.
 */
using System;
using System.Globalization;
using Welrazo.Strings;
using Xamarin.Forms;

namespace Welrazo.Converters.PracticeCharts
{
    public class ModelPropertyToDisplayStringConverter : IValueConverter
    {
        /// <summary>
        /// Only the key in value is used; targetType, parameter and culture are ignored.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A null value fails the string pattern and passes through; an empty string is
            // excluded here and also comes back as is.
            if (value is string label && !string.IsNullOrEmpty(label))
            {
                // Each tempo branch builds "low - high" plus the word from
                // AppResources.BpmLocalized, so only the numbers are fixed in code.
                if (label == "Tempo_30_39")
                {
                    // The numbers are literal text, not parsed from the key, so each key and its
                    // range must be kept in step by hand.
                    return $"30 - 39 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_40_49")
                {
                    return $"40 - 49 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_50_59")
                {
                    return $"50 - 59 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_60_69")
                {
                    return $"60 - 69 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_70_79")
                {
                    return $"70 - 79 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_80_89")
                {
                    return $"80 - 89 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_90_99")
                {
                    return $"90 - 99 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_100_109")
                {
                    // Buckets go on in steps of ten: Tempo_100_109 covers 100 through 109, and the
                    // key's two numbers appear in the text unchanged.
                    return $"100 - 109 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_110_119")
                {
                    return $"110 - 119 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_120_129")
                {
                    return $"120 - 129 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_130_139")
                {
                    return $"130 - 139 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_140_149")
                {
                    return $"140 - 149 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_150_159")
                {
                    return $"150 - 159 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_160_169")
                {
                    return $"160 - 169 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_170_179")
                {
                    return $"170 - 179 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_180_189")
                {
                    return $"180 - 189 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_190_199")
                {
                    return $"190 - 199 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_200_209")
                {
                    // String == is ordinal and case-sensitive, so a key with different case or
                    // extra spaces falls through to the final return.
                    return $"200 - 209 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_210_219")
                {
                    return $"210 - 219 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_220_229")
                {
                    return $"220 - 229 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_230_239")
                {
                    return $"230 - 239 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_240_249")
                {
                    return $"240 - 249 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_250_259")
                {
                    return $"250 - 259 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_260_269")
                {
                    return $"260 - 269 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_270_279")
                {
                    return $"270 - 279 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_280_289")
                {
                    return $"280 - 289 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_290_299")
                {
                    return $"290 - 299 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_300_309")
                {
                    // From Tempo_300_309 onward each lookup still tests every earlier key first,
                    // since the chain checks one key at a time in order.
                    return $"300 - 309 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_310_319")
                {
                    return $"310 - 319 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_320_329")
                {
                    return $"320 - 329 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_330_339")
                {
                    return $"330 - 339 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_340_349")
                {
                    return $"340 - 349 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_350_359")
                {
                    return $"350 - 359 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_360_369")
                {
                    return $"360 - 369 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_370_379")
                {
                    return $"370 - 379 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_380_389")
                {
                    // Tempo_380_389 is the last ten-wide bucket.
                    return $"380 - 389 {AppResources.BpmLocalized}";
                }
                else if (label == "Tempo_390_400")
                {
                    return $"390 - 400 {AppResources.BpmLocalized}";
                }
                else if (label == "AudioTrack")
                {
                    // Audio Track Time
                    return AppResources.AudioTrack;
                }
            }

            // Keys outside the list, such as a tempo bucket below 30 like Tempo_20_29, come back
            // as the raw key text.
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ModelPropertyToDisplayStringConverter.ConvertBack");
        }
    }
}
