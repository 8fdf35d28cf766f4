/*
 * Builds the list of settings entries for a settings screen and pushes the matching settings page
 * when an entry is chosen through NavigationCommand. AddAvailableSettings fills AvailableSettings
 * only when it is empty. ClearAvailableSettings empties it unless _isNavigatingForward is set.
 * Navigate sets that flag to true before awaiting a page push and back to false after the await,
 * so a clear requested while the push is pending leaves the entries in place.
 */
using Welrazo.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    public class SettingsListViewModel
    {
        /// <summary>
        /// Navigation stack given to the constructor; every page push in Navigate goes through it.
        /// </summary>
        private INavigation _navigation;
        /// <summary>
        /// True only between the start and the end of an awaited push in Navigate;
        /// ClearAvailableSettings reads it to decide whether to keep the list.
        /// </summary>
        private bool _isNavigatingForward;

        public ObservableCollection<SettingListModel> AvailableSettings { get; set; }

        public ICommand NavigationCommand { get; set; }

        public SettingsListViewModel(INavigation navigation)
        {
            // The command's parameter is handed to Navigate, which expects the tapped
            // SettingListModel.
            NavigationCommand = new FormsHelper.Mvvm.DelegateCommand(Navigate);
            _navigation = navigation;
            _isNavigatingForward = false;
            AvailableSettings = new ObservableCollection<SettingListModel>();
        }

        /// <summary>
        /// The method is idempotent. If any entry already exists nothing is added, so repeated
        /// calls never duplicate the seven entries. Each entry's Id is the HamburgerMenuOptions
        /// value that Navigate switches on, and each icon name is passed through
        /// GetIconFileNameForTheme.
        /// </summary>
        public void AddAvailableSettings()
        {
            if (!AvailableSettings.Any())
            {
                // The cast to FileImageSource relies on ImageSource.FromFile returning that type
                // in Xamarin.Forms.
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsQuickSettings, Description = Strings.AppResources.SettingsQuickSettingsDesc, Id = (int)HamburgerMenuOptions.QuickSettings, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_hamburger_settings.png")) });
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsRecording, Description = Strings.AppResources.SettingsRecordingDesc, Id = (int)HamburgerMenuOptions.RecordingSettings, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_hamburger_toggle_rec.png")) });
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsSounds, Description = Strings.AppResources.SettingsSoundsDesc, Id = (int)HamburgerMenuOptions.SoundsSettings, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_settings_sound.png")) });
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsSoundsVolumeBalance, Description = Strings.AppResources.SettingsSoundsVolumeBalanceDesc, Id = (int)HamburgerMenuOptions.SoundsVolumeBalance, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_settings_volume.png")) });
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsHardwareKeyboard, Description = Strings.AppResources.SettingsHardwareKeyboardDesc, Id = (int)HamburgerMenuOptions.HardwareKeyboard, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_settings_keyboard.png")) });
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsSpeechSynthesis, Description = Strings.AppResources.SettingsSpeechSynthesisDesc, Id = (int)HamburgerMenuOptions.SpeechSettings, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_hamburger_speech.png")) });
                AvailableSettings.Add(new SettingListModel { Header = Strings.AppResources.SettingsMisc, Description = Strings.AppResources.SettingsMiscDesc, Id = (int)HamburgerMenuOptions.MiscSettings, IconImage = (FileImageSource)ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_settings_paint.png")) });
            }
        }

        /// <summary>
        /// While a push started by Navigate is still awaited, the call is ignored and the entries
        /// stay, so they need not be rebuilt.
        /// </summary>
        public void ClearAvailableSettings()
        {
            if (!_isNavigatingForward)
            {
                AvailableSettings.Clear();
            }
        }

        /// <summary>
        /// A parameter that is null or not a SettingListModel gives Id 0 through the
        /// null-conditional access and ?? 0. A value that matches no case does nothing.
        /// </summary>
        private async void Navigate(object obj)
        {
            switch (Convert.ToInt32((obj as SettingListModel)?.Id ?? 0))
            {
                case (int)HamburgerMenuOptions.QuickSettings:
                    // The flag is raised before the await so that a ClearAvailableSettings call
                    // made while the push is pending keeps the list; it is lowered once the push
                    // completes. Every case below follows the same pattern.
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.QuickSettingsOptions());
                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.RecordingSettings:
                    _isNavigatingForward = true;

                    // iOS gets a RecordingBasicSettingsTab with an explicit title instead of the
                    // RecordingSettings page that other platforms get.
                    if (Device.RuntimePlatform != Device.iOS)
                    {
                        await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.RecordingSettings());
                    }
                    else
                    {
                        await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.RecordingBasicSettingsTab { Title = Strings.AppResources.PagenameRecordingSettings});
                    }

                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.OfflineModeSettings:
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.OfflineModeSettings());
                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.SoundsSettings:
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.MetronomeSoundSettings());
                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.SoundsVolumeBalance:
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.SoundsVolumeBalanceSettings());
                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.HardwareKeyboard:
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.HardwareKeyboardSettings());
                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.SpeechSettings:
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.SpeechSettings());
                    _isNavigatingForward = false;
                    break;
                case (int)HamburgerMenuOptions.MiscSettings:
                    _isNavigatingForward = true;
                    await Helpers.NavigationHelper.NavigateOnce(_navigation, new ApplicationPages.Settings.MiscSettings());
                    _isNavigatingForward = false;
                    break;
            }
        }
    }
}
