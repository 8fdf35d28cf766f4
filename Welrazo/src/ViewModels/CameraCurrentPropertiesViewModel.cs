/*
 * Exposes the app's current recording settings as read-only properties for a camera control, and
 * turns the control's recording start, stop and error notifications into events. Every property
 * reads StaticValues.Settings on each get, so nothing is cached, and nested recording parameters
 * fall back to 0 or an empty string when a link in the chain is null. The three commands are the
 * entry points the control calls, and each forwards to its matching event with this view model as
 * sender.
 */
using Welrazo.Helpers;
using FormsHelper.Mvvm;
using Shared.CameraControl.Enums;
using Shared.CameraControl.Interfaces;
using Shared.CameraControl.Models;
using System;
using System.Windows.Input;

namespace Welrazo.ViewModels
{
    public class CameraCurrentPropertiesViewModel : ViewModelBase, ICameraCurrentPropertiesViewModel
    {
        public bool IsRecordingEnabled
        {
            get => StaticValues.Settings.IsRecordingEnabled;
        }
        public bool IsRecordingUnprocessedAudioEnabled
        {
            get => StaticValues.Settings.IsRecordingUnprocessedAudioEnabled;
        }

        public bool IsRecordingAudioOnly
        {
            get => StaticValues.Settings.IsRecordingAudioOnly;
        }
        public int RecordingFps
        {
            // With no RecordingSettings or CameraParams the null-conditional chain yields null and
            // ?? default gives 0; width and height below follow the same rule.
            get => StaticValues.Settings.RecordingSettings?.CameraParams?.FrameRate ?? default;
        }

        public int RecordingVideoWidth
        {
            get => StaticValues.Settings.RecordingSettings?.CameraParams?.Width ?? default;
        }
        public int RecordingVideoHeight
        {
            get => StaticValues.Settings.RecordingSettings?.CameraParams?.Height ?? default;
        }
        public RecordingStoreUri RecordingStoreUri
        {
            get => StaticValues.Settings.RecordingPathUri;
        }
        public string RecordingDeviceCameraId
        {
            // A missing RecordingSettings gives an empty string rather than null.
            get => StaticValues.Settings.RecordingSettings?.SystemCameraId ?? string.Empty;
        }

        public PreferredMicrophoneSelection PreferredMicrophoneSelection
        {
            get => StaticValues.Settings.PreferredMicrophoneSelection;
        }
        public PreferredFocusMode PreferredFocusMode
        {
            get => StaticValues.Settings.PreferredFocusMode;
        }
        public RecordingExposureCompensation RecordingExposureCompensation
        {
            get => StaticValues.Settings.RecordingExposureCompensation;
        }

        public event EventHandler OnRecordingStarted;
        public event EventHandler<string> OnRecordingStopped;
        public event EventHandler<Exception> OnCameraException;

        public ICommand OnRecordingStartedCommand { get; set; }
        public ICommand OnRecordingStoppedCommand { get; set; }
        public ICommand OnCameraExceptionCommand { get; set; }

        public CameraCurrentPropertiesViewModel()
        {
            // Each event is invoked without a null check, so a handler must be attached before the
            // matching command runs, or the call throws NullReferenceException.
            OnRecordingStartedCommand = new DelegateCommand(_ => OnRecordingStarted.Invoke(this, null));
            // The parameter is cast with as, so a non-string parameter reaches handlers as null;
            // the exception command below does the same with Exception.
            OnRecordingStoppedCommand = new DelegateCommand(recordingConfirmationText => OnRecordingStopped.Invoke(this, recordingConfirmationText as string));
            OnCameraExceptionCommand = new DelegateCommand(exc => OnCameraException.Invoke(this, exc as Exception));
        }

        /// <summary>
        /// Only IsRecordingEnabled is re-announced; bindings to the other settings keep their old
        /// values until something reads them again.
        /// </summary>
        public void RefreshCameraVisibility()
        {
            OnPropertyChanged(nameof(IsRecordingEnabled));
        }
    } 
}
