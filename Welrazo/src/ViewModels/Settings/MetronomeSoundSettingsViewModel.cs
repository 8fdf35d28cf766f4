/*
 * Lets the user pick one sound from a fixed list for each of three metronome sound types (cowbell,
 * accent, helper) and hear it at once. The constructor primes the sound player with the three
 * saved keys and builds the list. ChangeSoundTypeTab then sets the active type and marks its saved
 * sound as selected. MetronomeSoundTapped saves a new choice for that active type, updates the
 * player and plays the sound. All tabs share the same items, so at most one item is selected at a
 * time, and the selection is recomputed on every tab change.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using FormsHelper.Mvvm;
using Shared.FilePicker.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Welrazo.ViewModels.Settings
{
    public class MetronomeSoundSettingsViewModel : ViewModelBase
    {
        #region Fields
        private ILocalFileManager _fileManager;
        private ISoundPlayer _soundPlayer;
        private List<MetronomeSoundViewModel> _predefinedSounds;
        /// <summary>
        /// The sound type that taps apply to; only ChangeSoundTypeTab sets it. Until that call it
        /// holds the enum's default value, and any value other than Cowbell, Accent or Helper makes
        /// a tap throw NotSupportedException.
        /// </summary>
        private MetronomeSoundType _currentSoundTab;
        #endregion

        #region Properties and Commands
        /// <summary>
        /// The same item instances are reused for every tab, and only IsSelected changes. The
        /// setter raises no change notification.
        /// </summary>
        public List<MetronomeSoundViewModel> PredefinedSounds
        {
            get => _predefinedSounds;
            set => _predefinedSounds = value;
        }

        public ICommand MetronomeSoundTappedCommand { get; set; }
        #endregion

        public MetronomeSoundSettingsViewModel()
        {
            _predefinedSounds = new List<MetronomeSoundViewModel>();

            _fileManager = DependencyResolver.GetLocalFileManager();
            _soundPlayer = DependencyResolver.GetSoundPlayer();
            // The keys come from saved settings, so the player starts with the stored choice for
            // all three types, not only for the active one.
            _soundPlayer.CowbellSoundKey = StaticValues.Settings.MetronomeSoundKeyForCowbell;
            _soundPlayer.AccentSoundKey = StaticValues.Settings.MetronomeSoundKeyForAccent;
            _soundPlayer.HelperSoundKey = StaticValues.Settings.MetronomeSoundKeyForHelper;
            _soundPlayer.Initialize();

            InitializePredefinedSounds();
            MetronomeSoundTappedCommand = new DelegateCommand(MetronomeSoundTapped);
        }

        /// <summary>
        /// Builds a fixed list of 47 sounds, all unselected. The SoundKey strings are what settings
        /// store and what the player receives, so a saved key matches an item only on an exact
        /// string match.
        /// </summary>
        private void InitializePredefinedSounds()
        {
            _predefinedSounds = new List<MetronomeSoundViewModel>()
            {
                new MetronomeSoundViewModel { SoundKey = "Bass Drum 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Bass Drum 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Beep", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Bongo 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Bongo 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Castanets", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Clave", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Claves 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Claves 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 03", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 04", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 05", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 06", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 07", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Click 08", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Cowbell 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Cowbell 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Cowbell 03", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Cowbell 04", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Cowbell 05", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Cowbell 06", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Snare rim click 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Snare rim click 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Snare rim shot", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Snare drum", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Triangle", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Hi-Hat 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Hi-Hat 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Hi-Hat 03", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Hi-Hat Open", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Maracas", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Metro Click 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Metro Click 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Metronome Bell", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Ping 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Ping 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Shaker", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Stick 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Stick 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Stick 03", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Stick 04", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Tambourine", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Woodblock 01", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Woodblock 02", IsSelected=false },
                new MetronomeSoundViewModel { SoundKey = "Woodblock 03", IsSelected=false },
            };
        }

        /// <summary>
        /// Handles a tap in this order: clear every selection, select the tapped item, store its
        /// key for the active type, reload that type's sound, wait 100 ms, then play it. The reload
        /// comes after the key is stored so the player picks up the new key.
        /// </summary>
        private async void MetronomeSoundTapped(object param)
        {
            var tappedSound = param as MetronomeSoundViewModel;
            DeselectAllSettings();
            tappedSound.IsSelected = true;
            SaveSelectedSoundSettingKeyValue(tappedSound);
            _soundPlayer.ReloadSound(_currentSoundTab);
            await System.Threading.Tasks.Task.Delay(100);
            _soundPlayer.Play(_currentSoundTab);
        }

        /// <summary>
        /// Writes the key to both the persisted setting and the player's matching property, so the
        /// two stay equal for the active type.
        /// </summary>
        private void SaveSelectedSoundSettingKeyValue(MetronomeSoundViewModel tappedSound)
        {
            switch (_currentSoundTab)
            {
                case MetronomeSoundType.Cowbell:
                    StaticValues.Settings.MetronomeSoundKeyForCowbell = tappedSound.SoundKey;
                    _soundPlayer.CowbellSoundKey = tappedSound.SoundKey;
                    break;

                case MetronomeSoundType.Accent:
                    StaticValues.Settings.MetronomeSoundKeyForAccent = tappedSound.SoundKey;
                    _soundPlayer.AccentSoundKey = tappedSound.SoundKey;
                    break;

                case MetronomeSoundType.Helper:
                    StaticValues.Settings.MetronomeSoundKeyForHelper = tappedSound.SoundKey;
                    _soundPlayer.HelperSoundKey = tappedSound.SoundKey;
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Switches the type that later taps apply to, selects that type's saved sound and returns
        /// it. Returns null when the saved key is not in the list. Example: switching to Accent
        /// with a saved accent key of Beep deselects everything and selects the Beep item.
        /// </summary>
        public MetronomeSoundViewModel ChangeSoundTypeTab(MetronomeSoundType newTab)
        {
            _currentSoundTab = newTab;

            MetronomeSoundViewModel selectedSound = null;

            switch (newTab)
            {
                case MetronomeSoundType.Cowbell:
                    selectedSound = SetSavedSoundSettingSelected(StaticValues.Settings.MetronomeSoundKeyForCowbell);
                    break;
                case MetronomeSoundType.Accent:
                    selectedSound = SetSavedSoundSettingSelected(StaticValues.Settings.MetronomeSoundKeyForAccent);
                    break;
                case MetronomeSoundType.Helper:
                    selectedSound = SetSavedSoundSettingSelected(StaticValues.Settings.MetronomeSoundKeyForHelper);
                    break;

                default:
                    throw new NotSupportedException();
            }

            return selectedSound;
        }

        /// <summary>
        /// Receives the saved key of whichever type is active. It deselects every item first, so
        /// afterwards exactly one item is selected, or none if no key matches. With duplicate keys,
        /// only the first match is used.
        /// </summary>
        private MetronomeSoundViewModel SetSavedSoundSettingSelected(string metronomeSoundKeyCowbell)
        {
            DeselectAllSettings();
            var selectedSound = _predefinedSounds.FirstOrDefault(s => s.SoundKey == metronomeSoundKeyCowbell);
            if (selectedSound != null)
            {
                selectedSound.IsSelected = true;
            }

            return selectedSound;
        }

        /// <summary>
        /// Each IsSelected change raises notifications for both IsSelected and SelectedColor on the
        /// item.
        /// </summary>
        private void DeselectAllSettings()
        {
            foreach (var sound in _predefinedSounds)
            {
                sound.IsSelected = false;
            }
        }
    }
}
