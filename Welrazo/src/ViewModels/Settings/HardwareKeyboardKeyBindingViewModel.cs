/*
 * Wraps a hardware keyboard key binding for display. Action, ActionName and IsLongPress are plain
 * properties, while ActionKeycode raises a change notification so a view refreshes when a new key
 * is assigned.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.Settings {
    public class HardwareKeyboardKeyBindingViewModel : ViewModelBase {
        private string _actionKeycode;

        public HardwareKeyboardAction Action { get; set; }

        public string ActionKeycode {
            get { return _actionKeycode; }
            set {
                _actionKeycode = value;
                OnPropertyChanged();
            }
        }

        public string ActionName { get; set; }
        public bool IsLongPress { get; set; }

        /// <summary>
        /// Copies Action, ActionKeycode and IsLongPress from the model. ActionName stays null for
        /// the caller to fill, and a null model yields null.
        /// </summary>
        public static HardwareKeyboardKeyBindingViewModel CreateFromModel(HardwareKeyboardKeyBindingModel model) {
            if (model != null) {
                return new HardwareKeyboardKeyBindingViewModel() {
                    Action = model.Action,
                    ActionKeycode = model.ActionKeycode,
                    IsLongPress = model.IsLongPress
                };
            }
            return null;
        }
    }
}
