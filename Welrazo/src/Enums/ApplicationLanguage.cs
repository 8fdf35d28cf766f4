/*
 * Lists interface languages; Automatic, value 0, comes before the eight named languages.
 */
namespace Welrazo.Enums
{
    public enum ApplicationLanguage
    {
        Automatic,
        English,
        Polish,
        German,
        French,
        Russian,
        Spanish,
        Italian,
        Portuguese
    }
}
