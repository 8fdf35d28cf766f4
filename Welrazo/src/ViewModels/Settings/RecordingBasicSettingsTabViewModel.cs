using System.Collections.Generic;
using Welrazo.Strings;

namespace Welrazo.ViewModels.Settings
{
    /// <summary>
    /// The basic recording tab: the camera choices plus the recording format, video or audio only.
    /// </summary>
    public class RecordingBasicSettingsTabViewModel : CameraSettingsViewModel
    {
        /// <summary>
        /// Video first, audio only second; the index matches Settings.IsRecordingAudioOnly.
        /// </summary>
        public List<string> RecordingFormats { get; } = new List<string> { AppResources.RecordingFormatVideo, AppResources.AudioOnlyRecording };

        public string SelectedRecordingFormat
        {
            get => RecordingFormats[Settings.IsRecordingAudioOnly ? 1 : 0];
            set
            {
                if (value == null)
                {
                    return;
                }

                Settings.IsRecordingAudioOnly = value == RecordingFormats[1];
                OnPropertyChanged();
            }
        }
    }
}
