using Welrazo.Enums;
using Welrazo.PracticeLoops.Models;

namespace Welrazo.PracticeLoops.Providers
{
    /// <summary>
    /// Picks the language code and loop description for the app language.
    /// </summary>
    public interface ILoopsDataLanguageProvider
    {
        string GetCurrentLanguageCode(ApplicationLanguage applicationLanguage);
        // We need to pass the application language as a method argument to make sure that we extract the current loop description for the force-reloaded app language
        string SelectCurrentLanguageDescription(ApplicationLanguage applicationLanguage, LoopDescriptions loopDescriptions);
    }
}
