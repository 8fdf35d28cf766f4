/*
 * Backs a settings screen where each of five fixed hardware-keyboard actions can be bound to one
 * key press or long press. The constructor builds the action rows from saved bindings and fills
 * gaps with unbound rows. BindKeyAction starts or cancels a pending binding, and the key-listener
 * handlers complete it, clear the same key from other rows and persist the result.
 * InitializeKeyboardManager must run before UninitializeKeyboardManager, and the handlers are
 * attached only between those two calls. InitializeRemoteControllerLicense checks the license
 * separately and offers navigation to another settings page when the remote-controller feature is
 * missing.
 */
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.PlatformComponents.HardwareKeyboardManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    public class HardwareKeyboardSettingsViewModel : GlobalSettingsViewModel
    {
        private readonly INavigation _navigation;
        private readonly ILicenseManager _licenseManager;
        private readonly IAnalyticsEventLogger _analyticsEventLogger;
        private IHardwareKeysListener _keyboardManager;
        /// <summary>
        /// The row waiting for a key, or null when no binding is in progress. BindKeyAction sets
        /// it; a cancel or either key handler clears it. At most one row waits at a time.
        /// </summary>
        private HardwareKeyboardKeyBindingViewModel _currentlyBindingAction;

        private bool _hasRemoteControllerLicense;
        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool HasRemoteControllerLicense
        {
            get { return _hasRemoteControllerLicense; }
            set
            {
                _hasRemoteControllerLicense = value;
                OnPropertyChanged(nameof(HasRemoteControllerLicense));
            }
        }

        /// <summary>
        /// Chooses the iOS-specific description on iOS and the general one on every other platform.
        /// </summary>
        public string HardwareKeyboardPageDesc
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return AppResources.HardwareKeyboardPageDescIos;
                }
                else
                {
                    return AppResources.HardwareKeyboardPageDesc;
                }
            }
        }

        /// <summary>
        /// Holds one row per action in a fixed order: metronome, recording, next, previous, tap
        /// tempo. No rows are added or removed after construction; only their keycode, press kind
        /// and name change.
        /// </summary>
        public ObservableCollection<HardwareKeyboardKeyBindingViewModel> AvailableActions { get; set; }
        public ICommand BindKeyActionCommand { get; set; }

        public HardwareKeyboardSettingsViewModel(INavigation navigation)
        {
            _navigation = navigation;
            _licenseManager = DependencyResolver.LocalGetLicenseManager();
            _analyticsEventLogger = DependencyResolver.GetAnalyticsEventLogger();
            BindKeyActionCommand = new DelegateCommand(BindKeyAction);

            AvailableActions = new ObservableCollection<HardwareKeyboardKeyBindingViewModel>();
            var savedKeyBindings = Settings.HardwareKeyboardKeyBindings;
            // Exactly five rows are built either way. When a saved list exists, only the first
            // saved entry for each action is used and the saved order is ignored. An action with
            // no saved entry, or whose CreateFromModel result is null, gets an unbound row with an
            // empty keycode and a short press.
            if (savedKeyBindings == null)
            {
                AvailableActions.Add(new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.StartStopMetronome, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.StartStopRecording, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.Next, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.Previous, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.TapTempo, ActionKeycode = string.Empty, IsLongPress = false });
            }
            else
            {
                AvailableActions.Add(HardwareKeyboardKeyBindingViewModel.CreateFromModel(savedKeyBindings.FirstOrDefault(s => s.Action == HardwareKeyboardAction.StartStopMetronome))
                    ?? new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.StartStopMetronome, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(HardwareKeyboardKeyBindingViewModel.CreateFromModel(savedKeyBindings.FirstOrDefault(s => s.Action == HardwareKeyboardAction.StartStopRecording))
                    ?? new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.StartStopRecording, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(HardwareKeyboardKeyBindingViewModel.CreateFromModel(savedKeyBindings.FirstOrDefault(s => s.Action == HardwareKeyboardAction.Next))
                    ?? new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.Next, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(HardwareKeyboardKeyBindingViewModel.CreateFromModel(savedKeyBindings.FirstOrDefault(s => s.Action == HardwareKeyboardAction.Previous))
                    ?? new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.Previous, ActionKeycode = string.Empty, IsLongPress = false });
                AvailableActions.Add(HardwareKeyboardKeyBindingViewModel.CreateFromModel(savedKeyBindings.FirstOrDefault(s => s.Action == HardwareKeyboardAction.TapTempo))
                    ?? new HardwareKeyboardKeyBindingViewModel { Action = HardwareKeyboardAction.TapTempo, ActionKeycode = string.Empty, IsLongPress = false });
            }

            // Names are assigned only after all rows exist because the localizer walks
            // AvailableActions. The rows built above have no display name before this call.
            LocalizeKeyBindingsActionNames();
        }

        /// <summary>
        /// Reads the current license features and updates HasRemoteControllerLicense. When the
        /// RemoteController flag is absent, it shows a dialog whose action opens
        /// OfflineModeSettings and then logs the tap. When the license is present, no dialog is
        /// shown.
        /// </summary>
        public async Task InitializeRemoteControllerLicense()
        {
            var license = _licenseManager.GetCurrentLicenseProductFeatures();
            HasRemoteControllerLicense = license.HasFlag(ProductFeatures.RemoteController);

            if (!HasRemoteControllerLicense)
            {
                await DialogHelpers.ShowCustomActionDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature, AppResources.PagenameOfflineModeSettings,
                    async () =>
                    {
                        // Navigation is awaited before logging, so the analytics event is written
                        // only after NavigateOnce completes.
                        await NavigationHelper.NavigateOnce(_navigation, new OfflineModeSettings());
                        _analyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(GetWelrazoPremiumPromptReason.MissingRemoteController);
                    });
            }
        }

        /// <summary>
        /// Sets ActionName on each row from its action. A row whose action is outside the five
        /// cases keeps whatever name it already had.
        /// </summary>
        private void LocalizeKeyBindingsActionNames()
        {
            foreach (var binding in AvailableActions)
            {
                switch (binding.Action)
                {
                    case HardwareKeyboardAction.StartStopMetronome:
                        binding.ActionName = AppResources.HardwareActionNameStartStopMetronome;
                        break;

                    case HardwareKeyboardAction.StartStopRecording:
                        binding.ActionName = AppResources.HardwareActionNameStartStopRecording;
                        break;

                    case HardwareKeyboardAction.Next:
                        binding.ActionName = AppResources.HardwareActionNameNext;
                        break;

                    case HardwareKeyboardAction.Previous:
                        binding.ActionName = AppResources.HardwareActionNamePrevious;
                        break;

                    case HardwareKeyboardAction.TapTempo:
                        binding.ActionName = AppResources.HardwareActionNameTapTempo;
                        break;
                }
            }
        }

        /// <summary>
        /// Works as a toggle. With no pending binding and a row given, that row becomes pending and
        /// shows the press-or-hold prompt in place of its keycode. Any other call cancels,
        /// including a tap on a different row while one is pending: rows still showing the prompt
        /// are cleared and the bindings are saved.
        /// </summary>
        private void BindKeyAction(object param)
        {
            var selectedBindingModel = param as HardwareKeyboardKeyBindingViewModel;
            if (selectedBindingModel != null && _currentlyBindingAction == null)
            {
                _currentlyBindingAction = selectedBindingModel;
                selectedBindingModel.ActionKeycode = AppResources.PressOrHoldButton;
            }
            else
            {
                // The prompt overwrote the pending row's old keycode, so a cancelled row ends up
                // empty and is saved as unbound rather than returned to its previous key.
                foreach (var action in AvailableActions)
                {
                    if (action.ActionKeycode == AppResources.PressOrHoldButton)
                    {
                        action.ActionKeycode = string.Empty;
                    }
                }

                _currentlyBindingAction = null;
                SaveKeyBindingsSettings();
            }
        }

        /// <summary>
        /// Resolves the listener, subscribes it, then attaches both handlers. The listener stored
        /// here is the one that UninitializeKeyboardManager later uses.
        /// </summary>
        public void InitializeKeyboardManager()
        {
            _keyboardManager = DependencyResolver.GetHardwareKeyboardManager();
            _keyboardManager.Subscribe();

            _keyboardManager.OnKeyPressed += KeyboardManager_OnKeyPressed;
            _keyboardManager.OnKeyLongPressed += KeyboardManager_OnKeyLongPressed;
        }

        /// <summary>
        /// Reverses InitializeKeyboardManager on the stored listener. Calling it before
        /// InitializeKeyboardManager dereferences a null _keyboardManager.
        /// </summary>
        public void UninitializeKeyboardManager()
        {
            _keyboardManager.Unsubscribe();
            _keyboardManager.OnKeyPressed -= KeyboardManager_OnKeyPressed;
            _keyboardManager.OnKeyLongPressed -= KeyboardManager_OnKeyLongPressed;
        }

        /// <summary>
        /// Completes a pending binding as a short press; with nothing pending, the key is ignored.
        /// The pending row is cleared before saving, so the next key press does not rebind it.
        /// </summary>
        private void KeyboardManager_OnKeyPressed(object sender, string keycode)
        {
            if (_currentlyBindingAction != null)
            {
                _currentlyBindingAction.ActionKeycode = keycode;
                _currentlyBindingAction.IsLongPress = false;
                UnbindActionForAllExcept(_currentlyBindingAction.ActionKeycode, _currentlyBindingAction.IsLongPress, _currentlyBindingAction);
                _currentlyBindingAction = null;
                SaveKeyBindingsSettings();
            }
        }

        /// <summary>
        /// Mirrors the short-press handler but records a long press. One key can therefore drive
        /// two actions, one on press and one on hold.
        /// </summary>
        private void KeyboardManager_OnKeyLongPressed(object sender, string keycode)
        {
            if (_currentlyBindingAction != null)
            {
                _currentlyBindingAction.ActionKeycode = keycode;
                _currentlyBindingAction.IsLongPress = true;
                UnbindActionForAllExcept(_currentlyBindingAction.ActionKeycode, _currentlyBindingAction.IsLongPress, _currentlyBindingAction);
                _currentlyBindingAction = null;
                SaveKeyBindingsSettings();
            }
        }

        /// <summary>
        /// Keeps each key and press-kind pair bound to at most one row. Example: Next is bound to
        /// key A, short press. Binding Previous to A short empties Next, while binding Previous to
        /// A long leaves Next on A short. The row being bound is excluded by reference.
        /// </summary>
        private void UnbindActionForAllExcept(string actionKeycode, bool isLongPress, HardwareKeyboardKeyBindingViewModel currentlyBindingAction)
        {
            var sameBindings = AvailableActions.Where(a => a.ActionKeycode == actionKeycode && a.IsLongPress == isLongPress && a != currentlyBindingAction);
            foreach (var binding in sameBindings)
            {
                binding.ActionKeycode = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds the whole saved list from the rows, skips those with a null or empty keycode,
        /// and replaces the stored setting as a whole. Example: if only tap tempo is bound, the
        /// saved list holds one entry, and the constructor later rebuilds the other four as unbound
        /// rows.
        /// </summary>
        private void SaveKeyBindingsSettings()
        {
            var keyBindingsForSave = new List<HardwareKeyboardKeyBindingModel>();
            foreach (var bindingModel in AvailableActions)
            {
                if (!string.IsNullOrEmpty(bindingModel.ActionKeycode))
                {
                    keyBindingsForSave.Add(new HardwareKeyboardKeyBindingModel
                    {
                        Action = bindingModel.Action,
                        ActionKeycode = bindingModel.ActionKeycode,
                        IsLongPress = bindingModel.IsLongPress
                    });
                }
            }

            StaticValues.Settings.HardwareKeyboardKeyBindings = keyBindingsForSave;
        }
    }
}
