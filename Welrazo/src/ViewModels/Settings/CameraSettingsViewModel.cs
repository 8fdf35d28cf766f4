/*
 * Lets the user pick the recording camera and a resolution from the database's scanned cameras. A
 * user choice is written at once to Settings.RecordingSettings. _isLoadingCameras is set whenever
 * the code itself fills the pickers, so the setters' save paths only react to user picks.
 * SelectCamera changes the resolution list and saves once at the end. RescanDeviceCamerasAsync
 * resets the app's scan flags, scans again and reloads both pickers.
 */
using FormsHelper.Mvvm;
using Shared.CameraControl.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Helpers;
using Welrazo.Models;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    /// <summary>
    /// The camera and resolution used for recording, chosen from the cameras scanned at start. A
    /// choice is stored at once in StaticValues.Settings.RecordingSettings.
    /// </summary>
    public class CameraSettingsViewModel : GlobalSettingsViewModel
    {
        #region Fields

        private List<DeviceCameraModel> _deviceCameras;
        private DeviceCameraModel _selectedCamera;
        private List<CameraRecordingParamModel> _possibleRecordingSettings;
        private CameraRecordingParamModel _selectedRecordingSettings;

        /// <summary>
        /// Set while the stored choice is being shown, so the pickers' echo is not stored back.
        /// </summary>
        private bool _isLoadingCameras;

        #endregion

        #region Properties

        /// <summary>
        /// Read from Settings each time. RescanDeviceCamerasAsync raises it after the new scan.
        /// </summary>
        public bool IsDeviceCameraSetupScanned => Settings.IsDeviceCameraSetupScanned;

        public List<DeviceCameraModel> DeviceCameras
        {
            get => _deviceCameras;
            set { _deviceCameras = value; OnPropertyChanged(); }
        }

        public DeviceCameraModel SelectedCamera
        {
            get => _selectedCamera;
            set
            {
                // Setting the same value again raises nothing and stores nothing.
                if (value == _selectedCamera)
                {
                    return;
                }

                _selectedCamera = value;
                OnPropertyChanged();
                // Only a user pick, not a load, and never null, switches the camera and its
                // resolution list.
                if (!_isLoadingCameras && value != null)
                {
                    SelectCamera(value);
                }
            }
        }

        public List<CameraRecordingParamModel> PossibleRecordingSettings
        {
            get => _possibleRecordingSettings;
            set
            {
                _possibleRecordingSettings = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasRecordingSettingsAvailable));
            }
        }

        public CameraRecordingParamModel SelectedRecordingSettings
        {
            get => _selectedRecordingSettings;
            set
            {
                if (value == _selectedRecordingSettings)
                {
                    return;
                }

                _selectedRecordingSettings = value;
                OnPropertyChanged();
                // Only a user pick, not a load, and never null, is written to the settings.
                if (!_isLoadingCameras && value != null)
                {
                    SaveRecordingSettings();
                }
            }
        }

        /// <summary>
        /// False for both a null list and an empty one.
        /// </summary>
        public bool HasRecordingSettingsAvailable => PossibleRecordingSettings?.Any() == true;

        public ICommand RescanDeviceCamerasCommand { get; }

        #endregion

        public CameraSettingsViewModel()
        {
            // The rescan is awaited inside the delegate, so the command itself finishes before the
            // rescan does.
            RescanDeviceCamerasCommand = new DelegateCommand(async _ => await RescanDeviceCamerasAsync());
        }

        #region Methods

        /// <summary>
        /// An async void entry for the page, so the caller does not wait for the load to finish.
        /// </summary>
        public async void OnViewPageAppeared()
        {
            await LoadDeviceCamerasAsync();
        }

        /// <summary>
        /// Shows the stored camera and the stored resolution, matched by quality, as the current
        /// choices.
        /// </summary>
        private async Task LoadDeviceCamerasAsync()
        {
            // The flag covers the whole load, so the pickers' setters do not save what is only
            // being shown.
            _isLoadingCameras = true;
            var recordingSettings = Settings.RecordingSettings;
            DeviceCameras = await StaticValues.Database.SelectDeviceCamerasAsync();
            // The stored camera is matched by SystemId. With no match, no camera is selected and
            // the resolution list is left empty.
            SelectedCamera = DeviceCameras.FirstOrDefault(c => c.SystemId == recordingSettings?.SystemCameraId);
            PossibleRecordingSettings = SelectedCamera != null
                ? await StaticValues.Database.SelectRecordingParamsAsync(SelectedCamera)
                : new List<CameraRecordingParamModel>();
            // The stored resolution is matched by its quality evaluation, not by reference. With
            // no match, no resolution is selected.
            SelectedRecordingSettings = PossibleRecordingSettings.FirstOrDefault(p =>
                p.CalculateFormalQualityEvaluation() == recordingSettings?.CameraParams?.CalculateFormalQualityEvaluation());
            _isLoadingCameras = false;
        }

        /// <summary>
        /// Keeps the current resolution when the new camera offers the same quality, otherwise takes
        /// the camera's best one.
        /// </summary>
        private async void SelectCamera(DeviceCameraModel camera)
        {
            // The quality is read before the list is replaced, because the old selection is lost
            // afterwards.
            var currentQuality = SelectedRecordingSettings?.CalculateFormalQualityEvaluation();
            _isLoadingCameras = true;
            PossibleRecordingSettings = await StaticValues.Database.SelectRecordingParamsAsync(camera);
            // A resolution with the same quality evaluation as before is kept. Otherwise the
            // highest evaluation is chosen, and an empty list leaves no resolution.
            SelectedRecordingSettings = PossibleRecordingSettings.FirstOrDefault(p => p.CalculateFormalQualityEvaluation() == currentQuality)
                ?? PossibleRecordingSettings.OrderByDescending(p => p.CalculateFormalQualityEvaluation()).FirstOrDefault();
            _isLoadingCameras = false;
            // Saved once, after the flag is cleared, because the setter skipped the save while the
            // flag was set.
            SaveRecordingSettings();
        }

        private void SaveRecordingSettings()
        {
            // A new model replaces the stored one. With no camera selected, the id is null.
            Settings.RecordingSettings = new RecordingSettingsModel
            {
                SystemCameraId = SelectedCamera?.SystemId,
                CameraParams = SelectedRecordingSettings
            };
        }

        /// <summary>
        /// Forgets the scan and the defaults, then runs the start-up scan again.
        /// </summary>
        private async Task RescanDeviceCamerasAsync()
        {
            // Clearing both flags makes the app's two "if not already" steps run again.
            Settings.IsDeviceCameraSetupScanned = false;
            Settings.IsDeviceCameraSetupDefaulted = false;

            var app = (App)Application.Current;
            await app.ScanDeviceCamerasIfNotScannedAlready();
            await app.DefaultRecordingSettingsIfNotDefaultedAlready();

            OnPropertyChanged(nameof(IsDeviceCameraSetupScanned));
            // Settings is raised too, so bindings on the settings object read it again.
            OnPropertyChanged(nameof(Settings));
            await LoadDeviceCamerasAsync();
        }

        #endregion
    }
}
