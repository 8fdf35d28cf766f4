using System.Collections.Generic;
using Welrazo.Enums;
using Welrazo.Strings;

namespace Welrazo.ViewModels.Settings
{
    /// <summary>
    /// Language and theme choices on top of the shared settings. Both raise PropertyChanged only
    /// when the stored value actually changes, since the page offers a restart on that event.
    /// </summary>
    public class MiscSettingsViewModel : GlobalSettingsViewModel
    {
        /// <summary>
        /// One entry per ApplicationLanguage member, in the enum's order; each language is named in
        /// itself.
        /// </summary>
        public List<string> LanguageOptions { get; } = new List<string>
        {
            AppResources.LanguageAutomatic, "English", "Polski", "Deutsch", "Français", "Русский", "Español", "Italiano", "Português"
        };

        public string SelectedLanguageOption
        {
            get => LanguageOptions[(int)Settings.ApplicationLanguage];
            set
            {
                var index = LanguageOptions.IndexOf(value);
                if (index < 0 || index == (int)Settings.ApplicationLanguage)
                {
                    return;
                }

                Settings.ApplicationLanguage = (ApplicationLanguage)index;
                OnPropertyChanged();
            }
        }

        public bool IsWhiteThemeApplied
        {
            get => Settings.ApplicationTheme == ApplicationTheme.Light;
            set
            {
                if (value == IsWhiteThemeApplied)
                {
                    return;
                }

                Settings.ApplicationTheme = value ? ApplicationTheme.Light : ApplicationTheme.Dark;
                OnPropertyChanged();
            }
        }
    }
}
