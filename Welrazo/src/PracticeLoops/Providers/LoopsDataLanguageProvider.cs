/*
 * Resolves a two-letter uppercase language code from the app's language setting and uses that code
 * to pick a loop description. An explicit language maps to a fixed code. Automatic, and any enum
 * value not listed, follows the device locale through ILocalization. Both methods catch
 * exceptions, log them under this class's name and fall back to English.
 */
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Interfaces;
using Welrazo.PracticeLoops.Models;
using System;

namespace Welrazo.PracticeLoops.Providers
{
    public class LoopsDataLanguageProvider : ILoopsDataLanguageProvider
    {
        private readonly ILocalization _localization;

        public LoopsDataLanguageProvider(ILocalization localization)
        {
            _localization = localization;
        }

        /// <summary>
        /// For Automatic, returns the code of the device locale, so a de-DE locale gives DE. A null
        /// locale or a null name gives EN. Locale codes outside the eight listed ones, such as JA,
        /// are returned unchanged.
        /// </summary>
        public string GetCurrentLanguageCode(ApplicationLanguage applicationLanguage)
        {
            try
            {
                switch (applicationLanguage)
                {
                    case ApplicationLanguage.Automatic:
                        return _localization.GetCurrentLocale()?.TwoLetterISOLanguageName?.ToUpper() ?? "EN";
                    case ApplicationLanguage.Polish:
                        return "PL";
                    case ApplicationLanguage.English:
                        return "EN";
                    case ApplicationLanguage.German:
                        return "DE";
                    case ApplicationLanguage.French:
                        return "FR";
                    case ApplicationLanguage.Russian:
                        return "RU";
                    case ApplicationLanguage.Spanish:
                        return "ES";
                    case ApplicationLanguage.Italian:
                        return "IT";
                    case ApplicationLanguage.Portuguese:
                        return "PT";
                    default:
                        return _localization.GetCurrentLocale()?.TwoLetterISOLanguageName?.ToUpper() ?? "EN";
                }
            }
            catch (Exception e)
            {
                e.LogException(nameof(LoopsDataLanguageProvider)).ConfigureAwait(false);

                return "EN";
            }
        }

        /// <summary>
        /// Unknown codes fall to the English text. For example, a device locale returned as JA by
        /// GetCurrentLanguageCode selects EnglishDescription. The chosen string may still be null
        /// if that language's text was never set.
        /// </summary>
        public string SelectCurrentLanguageDescription(ApplicationLanguage applicationLanguage, LoopDescriptions loopDescriptions)
        {
            try
            {
                string languageCode = GetCurrentLanguageCode(applicationLanguage);

                switch (languageCode)
                {
                    case "EN":
                        return loopDescriptions.EnglishDescription;
                    case "PL":
                        return loopDescriptions.PolishDescription;
                    case "DE":
                        return loopDescriptions.GermanDescription;
                    case "FR":
                        return loopDescriptions.FrenchDescription;
                    case "RU":
                        return loopDescriptions.RussianDescription;
                    case "ES":
                        return loopDescriptions.SpanishDescription;
                    case "IT":
                        return loopDescriptions.ItalianDescription;
                    case "PT":
                        return loopDescriptions.PortugueseDescription;
                    default:
                        return loopDescriptions.EnglishDescription;
                }
            }
            catch (Exception e)
            {
                // A null loopDescriptions makes the switch throw, so control lands here and the
                // result is string.Empty.
                e.LogException(nameof(LoopsDataLanguageProvider)).ConfigureAwait(false);

                return loopDescriptions?.EnglishDescription ?? string.Empty;
            }
        }
    }
}
