/*
 * Settings page that creates its own view model, binds to it, and reacts to its changes only while
 * visible. The handler is attached in OnAppearing and removed in OnDisappearing, so changes made
 * while the page is off-screen trigger nothing. A theme or language change asks for a restart, and
 * the reset button clears five hint-dialog flags in the shared settings.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FormsHelper.Controls;
using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Welrazo.Strings;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiscSettings : ContentPage
    {
        MiscSettingsViewModel _vm;

        public MiscSettings()
        {
            InitializeComponent();

            _vm = new MiscSettingsViewModel();
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so each appearance adds exactly one
            // handler and repeated navigation does not stack restart prompts.
            _vm.PropertyChanged += Vm_PropertyChanged;
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.PropertyChanged -= Vm_PropertyChanged;
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as literal strings, so renaming either view-model
            // property silently stops the restart prompt.
            if(e.PropertyName == "IsWhiteThemeApplied" || e.PropertyName == "SelectedLanguageOption")
            {
                if (Device.RuntimePlatform == "iOS")
                    DependencyResolver.GetToastDisplayer().ShowToast(AppResources.MiscSettingsChangesAppliedAfterRestart);
                else
                {
                    var result = await DialogHelpers.ShowYesNoMessageDialog(AppResources.RestartRequired, AppResources.RestartRequiredDesc);
                    if (result)
                    {
                        // The null-conditional skips termination when no process manager is
                        // returned.
                        DependencyResolver.GetHostProcessManager()?.TerminateHostProcess();
                    }
                }
            }           
        }

        private void BtnResetHints_Clicked(object sender, EventArgs e)
        {
            // Each flag is set back to false, undoing any earlier opt-out of that dialog.
            StaticValues.Settings.IsOnboardingTutorialDialogDisabled = false;
            StaticValues.Settings.IsEditPlaylistlDialogDisabled = false;
            StaticValues.Settings.IsPracticeChartsDialogDisabled = false;
            StaticValues.Settings.IsPracticeLoopsDialogDisabled = false;
            StaticValues.Settings.IsAchievementsDialogDisabled = false;
            DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, AppResources.HintsReset);
        }
    }
}
