/*
 * Exposes the shared StaticValues.Settings object as a bindable Settings property, assigned once
 * in the constructor.
 */
using Welrazo.Helpers;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.Settings {
    public class GlobalSettingsViewModel: ViewModelBase {
        public GlobalSettings Settings { get; set; }

        public GlobalSettingsViewModel() {
            Settings = StaticValues.Settings;
        }
    }
}
