/*
 * Holds a loop's description text in eight languages, one string per language.
 * LoopsDataLanguageProvider picks one of them from a language code and falls back to the English
 * text.
 */
namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopDescriptions
    {
        #region Properties

        public string EnglishDescription { get; set; }

        public string PolishDescription { get; set; }

        public string GermanDescription { get; set; }

        public string FrenchDescription { get; set; }

        public string SpanishDescription { get; set; }

        public string ItalianDescription { get; set; }

        public string PortugueseDescription { get; set; }

        public string RussianDescription { get; set; }

        #endregion
    }
}
