/*
 * Hosts a native camera preview for the cross-platform camera view and records video, or audio
 * only, into a stored tree URI, a new MediaStore entry or a DCIM subfolder. Setup runs when the
 * element is attached while visible, or later on page-appearing and app-resume messages.
 * Page-disappearing and app-sleep messages tear it down, and _isCameraInitialized keeps each pair
 * from running twice. A start/stop message toggles recording: starting opens an output descriptor
 * and then configures and starts a MediaRecorder on the unlocked camera; stopping finalizes the
 * recorder, relocks the camera, reports the saved path and asks the media scanner to index the
 * file. Most failures are handed to the view's OnCameraExceptionCommand instead of propagating.
 */
using System;
using Shared.CameraControl.Droid.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Shared.CameraControl.Views;
using FormsHelper.Mvvm;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using System.Linq;
using Java.IO;
using AndroidX.DocumentFile.Provider;
using Android.Provider;
using System.IO;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Android;
using Shared.CameraControl.Droid.Helpers;
using Android.Media;
using Android.OS;
using Android.App;
using Android.Net;
using Android.Runtime;
using Android.Widget;
using DroidContextHolder;
using Shared.CameraControl.Interfaces;
using Shared.CameraControl.Models;
using Android.Views;
using Shared.CameraControl.Droid.Listeners;
using Shared.CameraControl.Droid.Enums;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Shared.CameraControl.Views.CameraControlView), typeof(Shared.CameraControl.Droid.Renderers.CameraControlViewRenderer))]

namespace Shared.CameraControl.Droid.Renderers
{
    public class CameraControlViewRenderer : ViewRenderer<CameraControlView, CameraPreview>
    {
        #region Private Fields

        /// <summary>
        /// Tolerance passed to IsIntNearby when the requested video height is matched against 480,
        /// 720, 1080 and 2160.
        /// </summary>
        private const int RecordingDimensionsTolerance = 20;

        /// <summary>
        /// The same request code is sent with the camera, audio and storage permission requests.
        /// </summary>
        private const int RequestPermissionsRequestCode = 9874;

        private Context _context;
        private MediaRecorder _mediaRecorder;
        private CameraPreview _cameraPreview;
        /// <summary>
        /// Output of the current or last recording. It stays null on the API 29+ MediaStore path,
        /// so stop messages then report the default relative path and no media scan runs.
        /// </summary>
        private DocumentFile _targetFile;
        /// <summary>
        /// One listener is reused for every scan; its TargetFileUri is overwritten before each
        /// scan.
        /// </summary>
        private OnScanCompletedListener _mediaScanCompletedListener;
        /// <summary>
        /// Set in InitializeCamera's finally block, so it is assigned even when setup fails;
        /// GetOrientationHint reads the display rotation from it.
        /// </summary>
        private IWindowManager _windowManager;
        /// <summary>
        /// Fetched again on each API 28+ call to GetPreferredMicrophoneIfSelected and kept so that
        /// Dispose can release it.
        /// </summary>
        private AudioManager _audioManager;

        private CameraControlView _crossPlatformView;
        /// <summary>
        /// Source of every recording setting; OnElementChanged rejects a binding context that does
        /// not implement this interface.
        /// </summary>
        private ICameraCurrentPropertiesViewModel _cameraPropertiesViewModel;

        /// <summary>
        /// Set true only after InitializeCamera completes without throwing, and false after
        /// ReleaseCamera. The lifecycle handlers check it so that setup and release alternate.
        /// </summary>
        private bool _isCameraInitialized;
        #endregion

        #region C'tor & D'tor
        public CameraControlViewRenderer(Context context) : base(context)
        {
            this._context = context;
            // The scan listener is created once per renderer and sends its broadcasts through the
            // same context.
            this._mediaScanCompletedListener = new OnScanCompletedListener(context);
            this._isCameraInitialized = false;
        }
        #endregion

        #region Overrides
        protected override void OnElementChanged(ElementChangedEventArgs<CameraControlView> e)
        {
            // Moves the five MessagingCenter subscriptions from the old element to the new one, so
            // messages reach only the current element's renderer.
            base.OnElementChanged(e);

            //Initialize relative part of the view: settings, buttons, icons etc.
            if (e.OldElement != null)
            {
                //Clean up whatever is needed
                MessagingCenter.Unsubscribe<ViewModelBase, string>(this, "OnStartStopRecordingClicked");
                MessagingCenter.Unsubscribe<Page>(this, "OnHostPageAppearing");
                MessagingCenter.Unsubscribe<Page>(this, "OnHostPageDisappearing");
                MessagingCenter.Unsubscribe<Page>(this, "OnAppSleep");
                MessagingCenter.Unsubscribe<Page>(this, "OnAppResume");
            }
            // The binding context is read once, here. A new element without an
            // ICameraCurrentPropertiesViewModel makes this method throw before any subscription is
            // made.
            if (e.NewElement != null)
            {
                this._crossPlatformView = e.NewElement;
                this._cameraPropertiesViewModel = _crossPlatformView.BindingContext as ICameraCurrentPropertiesViewModel;
                if (_cameraPropertiesViewModel != null)
                {
                    MessagingCenter.Subscribe<ViewModelBase, string>(this, "OnStartStopRecordingClicked", StartStopRecordingClicked);
                    MessagingCenter.Subscribe<Page>(this, "OnHostPageAppearing", OnHostPageAppearing);
                    MessagingCenter.Subscribe<Page>(this, "OnHostPageDisappearing", OnHostPageDisappearing);
                    MessagingCenter.Subscribe<Page>(this, "OnAppSleep", OnAppSleep);
                    MessagingCenter.Subscribe<Page>(this, "OnAppResume", OnAppResume);
                    // Only a visible element starts the camera now; a hidden one waits for an
                    // appearing or resume message.
                    if (e.NewElement.IsVisible && !this._isCameraInitialized)
                    {
                        InitializeCamera();
                    }
                }
                else
                {
                    throw new ArgumentException("Camera requires ICameraCurrentPropertiesViewModel BindingContext.");
                }
            }
        }

        /// <summary>
        /// Builds the preview for the current recording type, opens the camera for video and marks
        /// the renderer initialized. It is called from OnElementChanged and from the appearing and
        /// resume handlers.
        /// </summary>
        private void InitializeCamera()
        {
            try
            {
                // Permissions are requested one at a time: audio only after camera access is
                // granted, and storage (below API 29) only after both. The shared Pending flags
                // stop a second request while a dialog is still open.
                if (ContextCompat.CheckSelfPermission(this._context, Manifest.Permission.Camera) != Permission.Granted && !CameraControlHelpers.IsPermissionForCameraPending)
                {
                    ActivityCompat.RequestPermissions(ContextHolder.FormsContext, new string[] { Manifest.Permission.Camera }, RequestPermissionsRequestCode);
                    CameraControlHelpers.IsPermissionForCameraPending = true;
                }

                if (ContextCompat.CheckSelfPermission(this._context, Manifest.Permission.RecordAudio) != Permission.Granted && !CameraControlHelpers.IsPermissionForAudioRecordPending)
                {
                    if (ContextCompat.CheckSelfPermission(_context, Manifest.Permission.Camera) == Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(ContextHolder.FormsContext, new string[] { Manifest.Permission.RecordAudio }, RequestPermissionsRequestCode);
                        CameraControlHelpers.IsPermissionForAudioRecordPending = true;
                    }
                }

                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Q && ContextCompat.CheckSelfPermission(_context, Manifest.Permission.WriteExternalStorage) != Permission.Granted && !CameraControlHelpers.IsPermissionForWriteExternalStoragePending)
                {
                    if (ContextCompat.CheckSelfPermission(_context, Manifest.Permission.Camera) == Permission.Granted &&
                            ContextCompat.CheckSelfPermission(_context, Manifest.Permission.RecordAudio) == Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(ContextHolder.FormsContext, new string[] { Manifest.Permission.WriteExternalStorage }, RequestPermissionsRequestCode);
                        CameraControlHelpers.IsPermissionForWriteExternalStoragePending = true;
                    }
                }

                // Audio-only mode passes the view's RecordingAudioOnlyViewText to the preview and
                // never opens a camera.
                if (_cameraPropertiesViewModel.IsRecordingAudioOnly)
                {
                    this._cameraPreview = new CameraPreview(this._context, RecordingType.AudioOnly, _crossPlatformView.RecordingAudioOnlyViewText, _cameraPropertiesViewModel.PreferredFocusMode, _cameraPropertiesViewModel.RecordingExposureCompensation);
                }
                else
                {
                    this._cameraPreview = new CameraPreview(this._context, RecordingType.AudioVideo, null, _cameraPropertiesViewModel.PreferredFocusMode, _cameraPropertiesViewModel.RecordingExposureCompensation);
                }
                SetNativeControl(_cameraPreview);

                if (!_cameraPropertiesViewModel.IsRecordingAudioOnly)
                {
                    // RecordingDeviceCameraId is a string converted to the camera index; a
                    // non-numeric value throws here and is handled by the catch below.
                    Control.Camera = global::Android.Hardware.Camera.Open(Convert.ToInt32(_cameraPropertiesViewModel.RecordingDeviceCameraId));
                }

                _cameraPreview.IsRecording = false;
                // The surface holder is reattached and the preview restarted only when the preview
                // already reports it is previewing, and never in audio-only mode.
                if (_cameraPreview != null && _cameraPreview.IsPreviewing && !_cameraPropertiesViewModel.IsRecordingAudioOnly)
                {
                    _cameraPreview.Camera.SetPreviewDisplay(Control.Holder);
                    _cameraPreview.RefreshStartCameraPreview();
                }
                this._isCameraInitialized = true;
            }
            catch (Exception ex)
            {
                // While any permission request is pending, failures here are expected and
                // swallowed. _isCameraInitialized stays false, so the next appearing or resume
                // message tries again.
                if (!CameraControlHelpers.IsPermissionForCameraPending && !CameraControlHelpers.IsPermissionForAudioRecordPending && !CameraControlHelpers.IsPermissionForWriteExternalStoragePending)
                {
                    _crossPlatformView.OnCameraExceptionCommand?.Execute(ex);
                }
            }
            finally
            {
                //Init WindowManager responsible for rotation calculation
                _windowManager = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            }
        }


        /// <summary>
        /// Maps the view model's microphone choice to the first input device of the matching type,
        /// ordered by device id. It returns null below API 28, when nothing matches, for choices
        /// without a case, or on any exception, and null leaves the recorder on its default input.
        /// </summary>
        private AudioDeviceInfo GetPreferredMicrophoneIfSelected()
        {
            try
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 28 && _cameraPropertiesViewModel != null)
                {
                    _audioManager = _context.GetSystemService(Context.AudioService).JavaCast<AudioManager>();
                    var audioDevices = _audioManager.GetDevices(GetDevicesTargets.Inputs).OrderBy(ai => ai.Id);
                    switch (_cameraPropertiesViewModel.PreferredMicrophoneSelection)
                    {
                        case Shared.CameraControl.Enums.PreferredMicrophoneSelection.SPEAKER:
                            return audioDevices.FirstOrDefault(ai => ai.Type == Android.Media.AudioDeviceType.BuiltinMic);
                        case Shared.CameraControl.Enums.PreferredMicrophoneSelection.HEADPHONES_AND_BLUETOOTH:
                            // This choice matches wired headphone or wired headset inputs only.
                            return audioDevices.FirstOrDefault(ai => ai.Type == Android.Media.AudioDeviceType.WiredHeadphones || ai.Type == Android.Media.AudioDeviceType.WiredHeadset);
                        case Shared.CameraControl.Enums.PreferredMicrophoneSelection.BUSBUILTIN:
                            return audioDevices.FirstOrDefault(ai => ai.Type == Android.Media.AudioDeviceType.UsbHeadset);
                        case Shared.CameraControl.Enums.PreferredMicrophoneSelection.BLUETOOTH:
                            return audioDevices.FirstOrDefault(ai => ai.Type == Android.Media.AudioDeviceType.BluetoothSco);
                        default:
                            return null;
                    }
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }


        private void ReleaseCamera()
        {
            try
            {
                // An active recording is stopped, reported and scanned before the camera is
                // released, so the file is finalized first.
                if (base.Control.IsRecording)
                {
                    StopMediaRecording();
                    _crossPlatformView.OnRecordingStoppedCommand?.Execute($"{_crossPlatformView.ConfirmationToastText}: {(_targetFile?.Uri.Path ?? GetMediaStoreDefaultRelativePath())}");
                    RegisterRecordedMedia();
                }
                Control.Camera?.Release();
                // If Stop or Release throws, the catch block below releases the camera and clears
                // _isCameraInitialized instead.
                this._isCameraInitialized = false;
            }

            //Handle scenario when Camera is damaged/locked by another process and camMediaRecorder throws an exception trying to stop recording.
            catch (Exception ex)
            {
                _crossPlatformView.OnCameraExceptionCommand?.Execute(ex);
                _mediaRecorder?.Release();
                Control.IsRecording = false;
                Control.Camera?.Lock();
                Control.Camera?.Release();
                this._isCameraInitialized = false;
            }
        }

        /// <summary>
        /// Toggles on the preview's IsRecording flag; launchContextName is used only for the
        /// generated file name.
        /// </summary>
        private void StartStopRecordingClicked(ViewModelBase viewModel, string launchContextName)
        {
            if (_cameraPreview.IsRecording)
            {
                try
                {
                    StopMediaRecording();
                    // The message shows _targetFile's path, or the MediaStore relative path when
                    // no DocumentFile was created (the API 29+ default storage path).
                    _crossPlatformView.OnRecordingStoppedCommand?.Execute($"{_crossPlatformView.ConfirmationToastText}: {(_targetFile?.Uri.Path ?? GetMediaStoreDefaultRelativePath())}");
                    RegisterRecordedMedia();
                }
                //We need to catch any exception that might occur trying to stop camMediaRecorder since there is no way to check if current camera in a target device can actually record video.
                catch (Exception ex)
                {
                    _crossPlatformView.OnCameraExceptionCommand?.Execute(ex);
                    // After a failed stop, the recorder is released and the camera relocked so the
                    // preview can keep using it.
                    _mediaRecorder.Release();
                    _cameraPreview.IsRecording = false;
                    Control.Camera?.Lock();
                }
            }
            else
            {
                try
                {
                    // The descriptor must exist before StartMediaRecorder passes it to
                    // SetOutputFile. IsRecording is set only after Start succeeds.
                    Java.IO.FileDescriptor targetFileDescriptor = PrepareMediaRecordingDirectory(launchContextName);
                    StartMediaRecorder(targetFileDescriptor);
                    _cameraPreview.IsPreviewing = true;
                    _cameraPreview.IsRecording = true;
                    _crossPlatformView.OnRecordingStartedCommand?.Execute(null);
                }
                catch (System.Exception ex)
                {
                    _crossPlatformView.OnCameraExceptionCommand?.Execute(ex);
                    // A failure in preparing or starting leaves IsRecording false; the recorder is
                    // released and the camera returned to this process.
                    _mediaRecorder?.Release();
                    Control.Camera?.Lock();
                }
            }
        }

        private void StopMediaRecording()
        {
            // Stop, Reset and Release must run in this order. MediaRecorder.Stop throws when no
            // valid data was recorded, and every caller wraps this method in a catch.
            _mediaRecorder.Stop();
            _mediaRecorder.Reset();
            _mediaRecorder.Release();
            _cameraPreview.IsRecording = false;
            // Lock takes the camera back from MediaRecorder so the preview owns it again.
            Control.Camera?.Lock();
        }

        private void RegisterRecordedMedia()
        {
            // Scans only when a DocumentFile was created. The URI's path goes to the scanner, and
            // the listener falls back to the URI itself if the scanner returns none.
            if (_targetFile?.IsFile ?? false)
            {
                _mediaScanCompletedListener.TargetFileUri = _targetFile.Uri;
                MediaScannerConnection.ScanFile(_context, new string[] { _targetFile.Uri.Path }, null, _mediaScanCompletedListener);
            }
        }

        /// <summary>
        /// Picks the destination in this order: the stored tree URI, then on API 29+ a new
        /// MediaStore entry, otherwise a DCIM subfolder named after the app. Each branch returns a
        /// descriptor opened in write mode, and the MediaStore branch returns early without setting
        /// _targetFile.
        /// </summary>
        private FileDescriptor PrepareMediaRecordingDirectory(string launchContextName)
        {
            _targetFile = null;
            DocumentFile targetDirectory = null;
            var recordingStoreUri = _cameraPropertiesViewModel.RecordingStoreUri;
            if (recordingStoreUri != null)
            {
                // Builds a copy of the stored URI from its scheme, path, authority and fragment,
                // and passes that copy to FromTreeUri.
                var uriBuilder = new Android.Net.Uri.Builder();
                uriBuilder.Scheme(recordingStoreUri.Scheme).EncodedPath(recordingStoreUri.EncodedPath).Path(recordingStoreUri.Path).Authority(recordingStoreUri.Authority).EncodedAuthority(recordingStoreUri.EncodedAuthority)
                    .EncodedFragment(recordingStoreUri.EncodedFragment).EncodedPath(recordingStoreUri.EncodedPath);
                var treeUri = uriBuilder.Build();
                targetDirectory = DocumentFile.FromTreeUri(_context, treeUri);
            }
            else
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
                {
                    var resolver = _context.ContentResolver;
                    var contentValues = new ContentValues();
                    // The display name, title and relative path all come from the same helpers
                    // used for the stop message, so the reported path matches where the entry was
                    // filed.
                    contentValues.Put(MediaStore.IMediaColumns.DisplayName, GenerateDefaultFileName(launchContextName));
                    contentValues.Put(MediaStore.IMediaColumns.Title, GenerateDefaultFileName(launchContextName));
                    contentValues.Put(MediaStore.IMediaColumns.RelativePath, GetMediaStoreDefaultRelativePath());

                    Android.Net.Uri mediaUri = null;
                    // The MIME type and the collection (Audio or Video) follow the recording type,
                    // matching the encoders StartMediaRecorder sets.
                    if (_cameraPropertiesViewModel.IsRecordingAudioOnly)
                    {
                        contentValues.Put(MediaStore.IMediaColumns.MimeType, "audio/aac");
                        mediaUri = resolver.Insert(MediaStore.Audio.Media.ExternalContentUri, contentValues);
                    }
                    else
                    {
                        contentValues.Put(MediaStore.IMediaColumns.MimeType, "video/mp4");
                        mediaUri = resolver.Insert(MediaStore.Video.Media.ExternalContentUri, contentValues);
                    }
                    return resolver.OpenFileDescriptor(mediaUri, "w").FileDescriptor;
                }
                else
                {
                    var dcimDirectory = global::Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;
                    // The folder is the DCIM path plus the app name, joined by the Java.IO.File
                    // constructor.
                    var storageDirectory = new Java.IO.File(dcimDirectory, GetApplicationName(_context));
                    // Mkdir makes only the app-named folder under DCIM.
                    if (!storageDirectory.Exists())
                    {
                        storageDirectory.Mkdir();
                    }
                    targetDirectory = DocumentFile.FromFile(storageDirectory);
                }
            }

            // CreateFile receives a name without an extension, and the MIME type lets the document
            // provider add one.
            if (_cameraPropertiesViewModel.IsRecordingAudioOnly)
            {
                _targetFile = targetDirectory.CreateFile("audio/aac", GenerateDefaultFileName(launchContextName));
            }
            else
            {
                _targetFile = targetDirectory.CreateFile("video/mp4", GenerateDefaultFileName(launchContextName));
            }

            // CreateFile returns null on failure. The exception thrown here reaches the catch in
            // StartStopRecordingClicked and then the view's exception command.
            if (_targetFile == null)
            {
                throw new AccessViolationException("StorageDirectory did not create proper DocumentFile. Check Storage permissions.");
            }
            return _context.ContentResolver.OpenFileDescriptor(_targetFile.Uri, "w").FileDescriptor; //Return our documentFile descriptor
        }

        private string GetApplicationName(Context context)
        {
            // NonLocalizedLabel is set only when the manifest label is a literal string. A label
            // given as a string resource yields null here and falls back to "Recordings".
            string appName = context.ApplicationInfo.NonLocalizedLabel?.ToString();
            if (string.IsNullOrEmpty(appName))
            {
                return "Recordings";
            }
            return appName;
        }

        /// <summary>
        /// launchContextName is inserted unchanged, so it must contain only characters valid in a
        /// file name.
        /// </summary>
        private string GenerateDefaultFileName(string launchContextName)
        {
            // The time stamp has one-second precision. For example, context "Live" at 2024-03-05
            // 14:07:09 gives Welrazo_Live_2024-03-05_14-07-09. Two recordings started in the
            // same second get the same name.
            return $"Welrazo_{launchContextName}_{DateTime.Now.Year}-{DateTime.Now.Month:00}-{DateTime.Now.Day:00}_{DateTime.Now.Hour:00}-{DateTime.Now.Minute:00}-{DateTime.Now.Second:00}";
        }

        /// <summary>
        /// Returns a MediaStore relative path. For an app labelled Cam it gives DCIM/Cam for video
        /// and Music/Cam in audio-only mode.
        /// </summary>
        private string GetMediaStoreDefaultRelativePath()
        {
            if (_cameraPropertiesViewModel.IsRecordingAudioOnly)
            {
                return Android.OS.Environment.DirectoryMusic + "/" + GetApplicationName(_context);
            }
            return Android.OS.Environment.DirectoryDcim + "/" + GetApplicationName(_context);
        }

        /// <summary>
        /// MediaRecorder needs its setters in a fixed order: sources first, then profile or output
        /// format and encoders, then output file, orientation and preview surface, and finally
        /// Prepare and Start. Moving a call can make it throw IllegalStateException.
        /// </summary>
        private void StartMediaRecorder(Java.IO.FileDescriptor targetFile)
        {
            _mediaRecorder = new Android.Media.MediaRecorder();
            // Unlock hands the camera to MediaRecorder; every stop and error path calls Lock to
            // take it back.
            Control.Camera?.Unlock();
            if (!_cameraPropertiesViewModel.IsRecordingAudioOnly)
            {
                _mediaRecorder.SetCamera(Control.Camera);
            }
            // The unprocessed source is used only from API 24 and only when enabled; otherwise the
            // camcorder-tuned input is used.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 24 && _cameraPropertiesViewModel.IsRecordingUnprocessedAudioEnabled)
            {
                _mediaRecorder.SetAudioSource(AudioSource.Unprocessed);
            }
            else
            {
                _mediaRecorder.SetAudioSource(AudioSource.Camcorder);
            }
            //Only on API Levels >=  28 we need to explicitly set preferred device id for MediaRecorder's audio. Otherwise (API < 28) it takes default microphone input of the device.
            var preferredAudioDevice = this.GetPreferredMicrophoneIfSelected();
            if ((int)Android.OS.Build.VERSION.SdkInt >= 28 && preferredAudioDevice != null)
            {
                _mediaRecorder.SetPreferredDevice(preferredAudioDevice);
            }

            //Defense mechanism: if device doesn't support HFR, selected camera fps is not defined, sometimes can cause crash.
            //In such case it will be substituted with lower quality (720p) and warning will be thrown.
            CamcorderProfile camcorderProfile = null;
            //Init recording session
            if (!_cameraPropertiesViewModel.IsRecordingAudioOnly)
            {
                bool isLowestRecommendedQualityApplied = false;
                (camcorderProfile, isLowestRecommendedQualityApplied) = FindClosestSupportedCamcorderProfile(_cameraPropertiesViewModel);
                _mediaRecorder.SetVideoSource(VideoSource.Camera);

                //Init MediaRecorder with selected settings
                if (_cameraPropertiesViewModel.RecordingVideoWidth != camcorderProfile.VideoFrameWidth && !isLowestRecommendedQualityApplied)
                {
                    camcorderProfile.VideoFrameWidth = _cameraPropertiesViewModel.RecordingVideoWidth;
                    camcorderProfile.VideoFrameHeight = _cameraPropertiesViewModel.RecordingVideoHeight;
                }
                // SetProfile applies output format, video size, frame rate, bitrates and encoders
                // in a single call, so no separate video encoder setters are needed.
                _mediaRecorder.SetProfile(camcorderProfile);
            }
            else
            {
                // Audio-only recording takes only the audio fields of the High profile and writes
                // AAC ADTS, matching the audio/aac file type chosen for the output.
                camcorderProfile = CamcorderProfile.Get(CamcorderQuality.High);
                _mediaRecorder.SetOutputFormat(OutputFormat.AacAdts);
                _mediaRecorder.SetAudioEncoder(camcorderProfile.AudioCodec);
                _mediaRecorder.SetAudioChannels(camcorderProfile.AudioChannels);
                _mediaRecorder.SetAudioEncodingBitRate(camcorderProfile.AudioBitRate);
                _mediaRecorder.SetAudioSamplingRate(camcorderProfile.AudioSampleRate);
            }
            _mediaRecorder.SetOutputFile(targetFile);
            if (!_cameraPropertiesViewModel.IsRecordingAudioOnly)
            {
                // The orientation hint and preview surface apply to video only, and both must be
                // set before Prepare.
                int orientationHint = GetOrientationHint(_cameraPropertiesViewModel.RecordingDeviceCameraId);
                _mediaRecorder.SetOrientationHint(orientationHint);
                _mediaRecorder.SetPreviewDisplay(this.Control.Surface);
            }
            _mediaRecorder.Prepare();
            _mediaRecorder.Start();
        }

        /// <summary>
        /// Due to Android OS fragmentation we need to modify source video file frame width if any Android device doesn't support high fps recording settings, because MediaRecorder will crash iteslf due incorrect data due to scaling, AndroidCamera howadays not give us information, whatever can device record video in selected resolutions and highest FPS.
        /// So this function will do Recording and Camera settings modification due to android device capability.
        /// </summary>
        /// <param name="cameraPropertiesViewModel">ViewModel containing Recording and Camera Crossplatform settings</param>
        /// <returns>Tuple containing <#Android.Media.CamcorderProfile> and <#System.Boolean> That shows is current preferred preferred recording quality result due to device capability.</returns>
        private (CamcorderProfile, bool) FindClosestSupportedCamcorderProfile(ICameraCurrentPropertiesViewModel cameraPropertiesViewModel)
        {
            var deviceCamera = Convert.ToInt32(_cameraPropertiesViewModel.RecordingDeviceCameraId);
            // Standard-rate requests (below 60 fps) at 1080, 720 and 480 are tried first. A
            // matching height whose profile is missing does not step down to a lower quality; it
            // falls through to the block below and then to the High fallback.
            if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 1080, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps < 60)
            {
                if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.Q1080p))
                {
                    var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.Q1080p);
                    return (cameraResultProfile, false);
                }
            }
            else if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 720, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps < 60)
            {
                if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.Q720p))
                {
                    var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.Q720p);
                    return (cameraResultProfile, false);
                }
            }
            else if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 480, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps < 60)
            {
                if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.Q480p))
                {
                    var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.Q480p);
                    return (cameraResultProfile, false);
                }
            }

            //Get most suitable camcorder profile if device supports it
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                // Here 2160 is tried at both frame rates, while 1080, 720 and 480 match only at 60
                // fps or more. For example, a 1080 request at 30 fps on a camera without a Q1080p
                // profile matches nothing here and ends at High with true.
                if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 2160, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps < 60)
                {
                    if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.Q2160p))
                    {
                        var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.Q2160p);
                        return (cameraResultProfile, false);
                    }
                }
                else if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 2160, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps >= 60)
                {
                    if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.HighSpeed2160p))
                    {
                        var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.HighSpeed2160p);
                        return (cameraResultProfile, false);
                    }
                }
                else if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 1080, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps >= 60)
                {
                    if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.HighSpeed1080p))
                    {
                        var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.HighSpeed1080p);
                        return (cameraResultProfile, false);
                    }
                }
                else if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 720, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps >= 60)
                {
                    if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.HighSpeed720p))
                    {
                        var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.HighSpeed720p);
                        return (cameraResultProfile, false);
                    }
                }
                else if (CameraControlHelpers.IsIntNearby(cameraPropertiesViewModel.RecordingVideoHeight, 480, RecordingDimensionsTolerance) && cameraPropertiesViewModel.RecordingFps >= 60)
                {
                    if (CamcorderProfile.HasProfile(deviceCamera, CamcorderQuality.HighSpeed480p))
                    {
                        var cameraResultProfile = CamcorderProfile.Get(CamcorderQuality.HighSpeed480p);
                        return (cameraResultProfile, false);
                    }
                }
            }

            //Defense case
            (_context as Activity)?.RunOnUiThread(() => Toast.MakeText(_context, "Cannot apply selected camera settings. Recording quality set to best possible.", ToastLength.Long).Show());
            // Fallback: shows a warning on the UI thread when the context is an Activity, and
            // returns High with true, which tells StartMediaRecorder to keep the profile's own
            // frame size.
            var lowestProfile = CamcorderProfile.Get(CamcorderQuality.High);
            return (lowestProfile, true);
        }

        /// <summary>
        /// Camera feed will be rotated in landscape mode for possible screen rotation. This function corrects rotation values depending on device rotation.
        /// </summary>
        /// <param name="deviceCamera">"0" for back camera, "1" for front camera.</param>
        /// <returns>Degrees as integer value for which camera frame should be rotated.</returns>
        private int GetOrientationHint(string deviceCamera)
        {
            // For the back camera, display Rotation0 gives a hint of 90 and Rotation90 gives 0.
            // The front camera swaps the results for Rotation0 and Rotation180 (270 and 90). Any
            // other rotation value returns 0.
            if (deviceCamera == "0")
            {
                switch (_windowManager.DefaultDisplay.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        return 90;
                    case SurfaceOrientation.Rotation90:
                        return 0;
                    case SurfaceOrientation.Rotation180:
                        return 270;
                    case SurfaceOrientation.Rotation270:
                        return 180;
                }
            }
            else
            {
                switch (_windowManager.DefaultDisplay.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        return 270;
                    case SurfaceOrientation.Rotation90:
                        return 0;
                    case SurfaceOrientation.Rotation180:
                        return 90;
                    case SurfaceOrientation.Rotation270:
                        return 180;
                }
            }
            return 0;
        }


        private void OnHostPageDisappearing(Page sender)
        {
            // Releases only if the camera is initialized, stopping and saving any active recording
            // first.
            if (this._isCameraInitialized)
            {
                ReleaseCamera();
            }
        }

        private void OnAppSleep(Page sender)
        {
            // Same guard as page disappearing, so a sleep message after the page has already gone
            // does nothing.
            if (this._isCameraInitialized)
            {
                this.ReleaseCamera();
            }
        }

        private void OnHostPageAppearing(Page sender)
        {
            // Initializes again only after a release, so a repeated appearing message does
            // nothing; visibility is not checked on this path.
            if (!this._isCameraInitialized)
            {
                this.InitializeCamera();
            }
        }

        private void OnAppResume(Page sender)
        {
            // Same guard as page appearing, so resume after a page that never released does
            // nothing.
            if (!this._isCameraInitialized)
            {
                InitializeCamera();
            }
        }

        #endregion


        /// <summary>
        /// Clean up native ressources. If working with native ressources on Android, you need to manage them in Dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            //Unsubscribe events
            MessagingCenter.Unsubscribe<ViewModelBase, string>(this, "OnStartStopRecordingClicked");
            // Unsubscribes the same five messages that OnElementChanged subscribes, so
            // MessagingCenter no longer calls a disposed renderer.
            MessagingCenter.Unsubscribe<Page>(this, "OnHostPageAppearing");
            MessagingCenter.Unsubscribe<Page>(this, "OnHostPageDisappearing");
            MessagingCenter.Unsubscribe<Page>(this, "OnAppSleep");
            MessagingCenter.Unsubscribe<Page>(this, "OnAppResume");
            //Release Objects
            _mediaRecorder?.Dispose();
            // Disposes the Java wrappers and clears the references so that the view and view model
            // can be collected. This runs whether disposing is true or false.
            _mediaRecorder = null;
            _targetFile?.Dispose();
            _targetFile = null;
            _windowManager?.Dispose();
            _windowManager = null;
            _audioManager?.Dispose();
            _audioManager = null;
            _crossPlatformView = null;
            _cameraPropertiesViewModel = null;
            // Detaches the native child views from both the renderer and the preview before the
            // base disposal.
            RemoveAllViews();
            _cameraPreview?.RemoveAllViews();
            base.Dispose(disposing);
        }
    }
}
