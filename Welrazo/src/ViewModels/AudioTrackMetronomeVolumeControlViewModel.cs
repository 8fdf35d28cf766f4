/*
 * Backs a dialog that edits the audio-track and metronome volume and balance of the parent page's
 * current metronome, and saves them. Its four bound properties read and write straight through to
 * the parent view model's AudioTrackMetronomeSettings, so the parent holds the state and this
 * class keeps no copy. When the parent reports that CurrentMetronome changed, it re-raises change
 * notifications for all four so the controls show the new metronome's values. Saving loads or
 * builds the metronome's stored settings model, copies the four values into it, writes it to the
 * database and then shows a toast.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Shared.CameraControl.Interfaces;
using System.Windows.Input;
using Xamarin.Forms;
using System.ComponentModel;
using Welrazo.Models;

namespace Welrazo.ViewModels
{
    public class AudioTrackMetronomeVolumeControlViewModel : ViewModelBase
    {
        private IToastDisplayer _toastDisplayer;

        /// <summary>
        /// The phone idiom gets 350; every other idiom, such as tablet or desktop, gets 580.
        /// </summary>
        public double DialogHeightRequest
        {
            get
            {
                if (Device.Idiom != TargetIdiom.Phone) return 580.0;
                return 350.0;
            }
        }

        /// <summary>
        /// Settings are read through this reference on every get, so values switch as soon as the
        /// parent's settings do.
        /// </summary>
        MetronomePageViewModel _parentViewModel;

        public int AudioTrackVolume
        {
            get => _parentViewModel.AudioTrackMetronomeSettings.AudioTrackVolume;

            set
            {
                _parentViewModel.AudioTrackMetronomeSettings.AudioTrackVolume = value;
                OnPropertyChanged(nameof(AudioTrackVolume));
            }
        }
        public int MetronomeVolume
        {
            get => _parentViewModel.AudioTrackMetronomeSettings.MetronomeVolume;
            set
            {
                _parentViewModel.AudioTrackMetronomeSettings.MetronomeVolume = value;
                OnPropertyChanged(nameof(MetronomeVolume));
            }
        }
        /// <summary>
        /// Balances are stored as MetronomeSoundBalance enum values and exposed as their underlying
        /// int for binding; the setter casts the int back to the enum.
        /// </summary>
        public int AudioTrackBalance
        {
            get => (int)_parentViewModel.AudioTrackMetronomeSettings.AudioTrackBalance;
            set
            {
                _parentViewModel.AudioTrackMetronomeSettings.AudioTrackBalance = (Enums.MetronomeSoundBalance)value;
                OnPropertyChanged(nameof(AudioTrackBalance));
            }
        }
        public int MetronomeSoundBalance
        {
            get => (int)_parentViewModel.AudioTrackMetronomeSettings.MetronomeSoundBalance;
            set
            {
                _parentViewModel.AudioTrackMetronomeSettings.MetronomeSoundBalance = (Enums.MetronomeSoundBalance)value;
                OnPropertyChanged(nameof(MetronomeSoundBalance));
            }
        }


        public ICommand SaveTappedCommand { get; set; }
        

        public AudioTrackMetronomeVolumeControlViewModel(
            Shared.PlatformComponents.GenericTasksLauncher.Interfaces.IToastDisplayer toastDisplayer,
            MetronomePageViewModel parentViewModel)
        {
            _toastDisplayer = toastDisplayer;

            _parentViewModel = parentViewModel;
            // This subscription is what lets the dialog follow a metronome switch made on the
            // parent page.
            _parentViewModel.PropertyChanged += ParentViewModel_PropertyChanged;

            SaveTappedCommand = new DelegateCommand(SaveTapped);
        }

        private void ParentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of CurrentMetronome matters here; every other parent property is
            // ignored.
            if (e.PropertyName == nameof(_parentViewModel.CurrentMetronome))
            {
                OnPropertyChanged(nameof(AudioTrackVolume));
                OnPropertyChanged(nameof(MetronomeVolume));
                OnPropertyChanged(nameof(AudioTrackBalance));
                OnPropertyChanged(nameof(MetronomeSoundBalance));
            }
        }

        private void SaveTapped(object obj)
        {
            // When the current metronome has no settings attached, the database is asked to select
            // them for it first, and the property is read again below.
            if (_parentViewModel.CurrentMetronome.AudioTrackMetronomeSettings == null)
            {
                StaticValues.Database.SelectAudioTrackMetronomeSettings(_parentViewModel.CurrentMetronome);
            }

            AudioTrackMetronomeSettingsModel model = _parentViewModel.CurrentMetronome.AudioTrackMetronomeSettings;

            // create a model assuming we already inserted default settings
            if (model == null)
            {
                // Still null after the select means nothing stored was found, so a fresh model
                // with Id 0 and no loop, count-in or frame offset is built from the dialog's
                // current values.
                model = new AudioTrackMetronomeSettingsModel()
                {
                    Id = 0,
                    IsLooped = false,
                    CountInBars = 0,
                    AudioTrackFramesOffset = 0,
                    IsUsingCustomMetronomeVolume = MetronomeVolume != StaticValues.Settings.MetronomeSoundVolumePercent,
                    IsUsingCustomMetronomeBalance = MetronomeSoundBalance != (int)StaticValues.Settings.MetronomeSoundBalance,
                    AudioTrackVolume = AudioTrackVolume,
                    MetronomeVolume = MetronomeVolume,
                    AudioTrackBalance = AudioTrackBalance,
                    MetronomeSoundBalance = MetronomeSoundBalance,
                };
            }
            else
            {
                // A custom flag is true only when the value differs from the app-wide setting;
                // with a global metronome volume of 80, a dialog value of 80 gives false and 60
                // gives true.
                model.IsUsingCustomMetronomeVolume = MetronomeVolume != StaticValues.Settings.MetronomeSoundVolumePercent;
                model.IsUsingCustomMetronomeBalance = MetronomeSoundBalance != (int)StaticValues.Settings.MetronomeSoundBalance;
                model.AudioTrackVolume = AudioTrackVolume;
                model.MetronomeVolume = MetronomeVolume;
                model.AudioTrackBalance = AudioTrackBalance;
                model.MetronomeSoundBalance = MetronomeSoundBalance;
            }
            // The same call serves both the freshly built model and an existing one, with the
            // current metronome passed alongside.
            StaticValues.Database.InsertOrUpdateAudioTrackMetronomeSettingsToMetronome(model, _parentViewModel.CurrentMetronome);

            // The confirmation toast is shown only after the database call returns.
            _toastDisplayer.ShowToast(AppResources.AudioTrackMetronomeSaveAndCloseDesc);
        }
    }
}
