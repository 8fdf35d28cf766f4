/*
 * Read-only contract for the recording settings in effect: whether recording is enabled or
 * audio-only, which camera, frame rate and resolution, the store URI, unprocessed-audio use, and
 * microphone, focus and exposure preferences.
 */
using Shared.CameraControl.Enums;
using Shared.CameraControl.Models;

namespace Shared.CameraControl.Interfaces
{
    public interface ICameraCurrentPropertiesViewModel
    {
        bool IsRecordingEnabled { get; }

        bool IsRecordingAudioOnly { get; }

        string RecordingDeviceCameraId { get; }

        int RecordingFps { get; }
        
        int RecordingVideoWidth { get; }
        
        int RecordingVideoHeight { get; }

        RecordingStoreUri RecordingStoreUri { get; }

        bool IsRecordingUnprocessedAudioEnabled { get; }

        PreferredMicrophoneSelection PreferredMicrophoneSelection { get; }

        PreferredFocusMode PreferredFocusMode { get; }

        RecordingExposureCompensation RecordingExposureCompensation { get; }
    }
}
