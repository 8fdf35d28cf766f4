/*
 * Backs the advanced recording settings tab, where each selected value reads from and writes
 * straight to the inherited Settings object, so there is no local copy to keep in step. Setters
 * raise change notifications for their own property and for any display string computed from it.
 * The recording folder is changed only by the two commands: one stores a folder returned by the
 * directory picker, the other clears the stored uri. Both then raise the notification for
 * RecordingPath, which is worked out from the stored uri each time it is read.
 */
using FormsHelper.Mvvm;
using FormsHelper.Utils;
using Shared.CameraControl.Enums;
using Shared.CameraControl.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.FeatureAvailabilityCheckers;
using Welrazo.Helpers;
using Welrazo.Strings;

namespace Welrazo.ViewModels.Settings
{
    /// <summary>
    /// The advanced recording tab: microphone, focus mode, exposure and the folder recordings are
    /// stored in. The value lists are written out because the enums carry aliases.
    /// </summary>
    public class RecordingAdvancedSettingsTabViewModel : CameraSettingsViewModel
    {
        #region Properties

        /// <summary>
        /// Nothing is stored here; each read calls FeatureAvailabilityCheckerExecutor again.
        /// </summary>
        public bool IsMicrophoneSelectionFeatureAvailable => FeatureAvailabilityCheckerExecutor.CheckFeatureAvailability<MicrophoneSelectionAvailabilityChecker>();

        /// <summary>
        /// Created once with the view model and never changed afterwards, so no change notification
        /// is ever raised for it.
        /// </summary>
        public List<PreferredMicrophoneSelection> PreferredMicrophoneSelections { get; } = new List<PreferredMicrophoneSelection>
        {
            PreferredMicrophoneSelection.None,
            PreferredMicrophoneSelection.SPEAKER,
            PreferredMicrophoneSelection.HEADPHONES_AND_BLUETOOTH,
            PreferredMicrophoneSelection.BUSBUILTIN,
            PreferredMicrophoneSelection.BLUETOOTH
        };

        public PreferredMicrophoneSelection SelectedPreferredMicrophone
        {
            get => Settings.PreferredMicrophoneSelection;
            // No display string depends on this value, so only its own change is raised, unlike
            // the focus and exposure setters.
            set { Settings.PreferredMicrophoneSelection = value; OnPropertyChanged(); }
        }

        public List<PreferredFocusMode> PreferredFocusModes { get; } = new List<PreferredFocusMode>
        {
            PreferredFocusMode.Continuous,
            PreferredFocusMode.FocusInfinity,
            PreferredFocusMode.Fixed,
            PreferredFocusMode.Auto
        };

        public PreferredFocusMode SelectedPreferredFocusMode
        {
            get => Settings.PreferredFocusMode;
            set
            {
                Settings.PreferredFocusMode = value;
                OnPropertyChanged();
                // SelectedPreferredFocusModeString is computed from this value, so without this
                // second notification a binding to it would keep showing the old wording.
                OnPropertyChanged(nameof(SelectedPreferredFocusModeString));
            }
        }

        public string SelectedPreferredFocusModeString
        {
            get
            {
                // Continuous, and any value that none of the cases names, falls to the default
                // branch, so Continuous gives PreferredFocusModeContinuous.
                switch (SelectedPreferredFocusMode)
                {
                    case PreferredFocusMode.FocusInfinity:
                        return AppResources.PreferredFocusModeInfinity;
                    case PreferredFocusMode.Fixed:
                        return AppResources.PreferredFocusModeFixed;
                    case PreferredFocusMode.Auto:
                        return AppResources.PreferredFocusModeAuto;
                    default:
                        return AppResources.PreferredFocusModeContinuous;
                }
            }
        }

        /// <summary>
        /// From darkest to brightest, as the slider runs.
        /// </summary>
        public List<RecordingExposureCompensation> RecordingExposureCompensations { get; } = new List<RecordingExposureCompensation>
        {
            RecordingExposureCompensation.NegativeMax,
            RecordingExposureCompensation.NegativeMedium,
            RecordingExposureCompensation.Normal,
            RecordingExposureCompensation.PositiveMedium,
            RecordingExposureCompensation.PositiveMax
        };

        public RecordingExposureCompensation SelectedRecordingExposureCompensation
        {
            get => Settings.RecordingExposureCompensation;
            set
            {
                Settings.RecordingExposureCompensation = value;
                OnPropertyChanged();
                // The display string is computed from this value, so it needs its own
                // notification.
                OnPropertyChanged(nameof(SelectedRecordingExposureCompensationString));
            }
        }

        /// <summary>
        /// Worded as the quick exposure toggle of the hamburger menu words it.
        /// </summary>
        public string SelectedRecordingExposureCompensationString
        {
            get
            {
                // For example, NegativeMedium gives the Darken text followed by " 50%". Normal,
                // and any value that no case names, gives the NoChange text with no percentage.
                switch (SelectedRecordingExposureCompensation)
                {
                    case RecordingExposureCompensation.NegativeMax:
                        return AppResources.ExposureCompensationDarken + " 100%";
                    case RecordingExposureCompensation.NegativeMedium:
                        return AppResources.ExposureCompensationDarken + " 50%";
                    case RecordingExposureCompensation.PositiveMedium:
                        return AppResources.ExposureCompensationBrighten + " 50%";
                    case RecordingExposureCompensation.PositiveMax:
                        return AppResources.ExposureCompensationBrighten + " 100%";
                    default:
                        return AppResources.ExposureCompensationNoChange;
                }
            }
        }

        /// <summary>
        /// The real path, else the encoded path of the chosen folder; the default folder when none
        /// is chosen.
        /// </summary>
        public string RecordingPath
        {
            get
            {
                // Read once into a local, so that both checks below look at the same object.
                var recordingPathUri = Settings.RecordingPathUri;
                if (recordingPathUri == null)
                {
                    // This is display text only; the setting itself stays null.
                    return "DCIM/Welrazo";
                }

                // A non-empty RealPath wins. If RealPath is null or empty, EncodedPath is shown
                // instead.
                return string.IsNullOrEmpty(recordingPathUri.RealPath) ? recordingPathUri.EncodedPath : recordingPathUri.RealPath;
            }
        }

        public ICommand SelectDefaultPathCommand { get; }
        public ICommand RestoreDefaultPathCommand { get; }

        #endregion

        public RecordingAdvancedSettingsTabViewModel()
        {
            // The uri is stored and RecordingPath refreshed only after the picker answers, inside
            // SelectDefaultPathAsync.
            SelectDefaultPathCommand = new DelegateCommand(async _ => await SelectDefaultPathAsync());
            RestoreDefaultPathCommand = new DelegateCommand(_ =>
            {
                // With the uri null, RecordingPath returns the default folder text, which the
                // notification below makes bindings show.
                Settings.RecordingPathUri = null;
                OnPropertyChanged(nameof(RecordingPath));
            });
        }

        /// <summary>
        /// A cancelled pick (null) keeps the current folder.
        /// </summary>
        private async Task SelectDefaultPathAsync()
        {
            // DependencyResolver supplies the platform's directory picker.
            var directory = await DependencyResolver.GetDirectoryPicker().PickDirectory();
            if (directory == null)
            {
                return;
            }

            // The fields are copied into a new RecordingStoreUri, so Settings holds its own object
            // rather than the one the picker returned.
            Settings.RecordingPathUri = new RecordingStoreUri
            {
                Authority = directory.Authority,
                EncodedAuthority = directory.EncodedAuthority,
                EncodedFragment = directory.EncodedFragment,
                EncodedPath = directory.EncodedPath,
                Path = directory.Path,
                RealPath = directory.RealPath,
                Scheme = directory.Scheme
            };
            // RecordingPath has no setter of its own, so bindings learn of the new folder only
            // through this call.
            OnPropertyChanged(nameof(RecordingPath));
        }
    }
}
