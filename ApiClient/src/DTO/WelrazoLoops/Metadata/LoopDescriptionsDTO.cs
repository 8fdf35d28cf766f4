/*
 * Holds one description string per language in eight fixed properties, so supporting another
 * language means adding a property rather than an entry.
 */
namespace ApiClient.DTO.WelrazoLoops.Metadata
{
    public sealed class LoopDescriptionsDTO : DTOBase
    {
        public string EnglishDescription { get; set; }

        public string PolishDescription { get; set; }

        public string GermanDescription { get; set; }

        public string FrenchDescription { get; set; }

        public string SpanishDescription { get; set; }

        public string ItalianDescription { get; set; }

        public string PortugueseDescription { get; set; }

        public string RussianDescription { get; set; }
    }
}
