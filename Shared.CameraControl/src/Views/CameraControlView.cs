/*
 * Exposes camera-recording settings and callbacks as Xamarin.Forms bindable properties on a view
 * that has no logic of its own. Each property pairs a static BindableProperty with a CLR wrapper
 * that reads and writes through GetValue and SetValue. Three properties hold display settings (a
 * toast toggle, toast text and audio-only view text), and three hold ICommand callbacks for
 * recording started, recording stopped and camera exceptions.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace Shared.CameraControl.Views
{
    public class CameraControlView : View
    {
        /// <summary>
        /// The registered name must equal the wrapper property's name for XAML bindings to resolve,
        /// and OneWay means values flow only from the binding source to the view.
        /// </summary>
        public static readonly BindableProperty IsConfirmationToastEnabledProperty = BindableProperty.Create("IsConfirmationToastEnabled", typeof(bool), typeof(CameraControlView), default(bool), BindingMode.OneWay);
        public bool IsConfirmationToastEnabled
        {
            get { return (bool)GetValue(IsConfirmationToastEnabledProperty); }
            set { SetValue(IsConfirmationToastEnabledProperty, value); }
        }

        /// <summary>
        /// Text properties default to an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty RecordingAudioOnlyViewTextProperty = BindableProperty.Create("RecordingAudioOnlyViewText", typeof(string), typeof(CameraControlView), string.Empty, BindingMode.OneWay);
        public string RecordingAudioOnlyViewText
        {
            get { return (string)GetValue(RecordingAudioOnlyViewTextProperty); }
            set { SetValue(RecordingAudioOnlyViewTextProperty, value); }
        }

        public static readonly BindableProperty ConfirmationToastTextProperty = BindableProperty.Create("ConfirmationToastText", typeof(string), typeof(CameraControlView), string.Empty, BindingMode.OneWay);
        public string ConfirmationToastText
        {
            get { return (string)GetValue(ConfirmationToastTextProperty); }
            set { SetValue(ConfirmationToastTextProperty, value); }
        }

        /// <summary>
        /// Command properties default to null, so any caller must check for null before calling
        /// Execute.
        /// </summary>
        public static readonly BindableProperty OnRecordingStartedCommandProperty = BindableProperty.Create("OnRecordingStartedCommand", typeof(ICommand), typeof(CameraControlView), null, BindingMode.OneWay);
        public ICommand OnRecordingStartedCommand
        {
            get { return (ICommand)GetValue(OnRecordingStartedCommandProperty); }
            set { SetValue(OnRecordingStartedCommandProperty, value); }
        }

        public static readonly BindableProperty OnRecordingStoppedCommandProperty = BindableProperty.Create("OnRecordingStoppedCommand", typeof(ICommand), typeof(CameraControlView), null, BindingMode.OneWay);
        public ICommand OnRecordingStoppedCommand
        {
            get { return (ICommand)GetValue(OnRecordingStoppedCommandProperty); }
            set { SetValue(OnRecordingStoppedCommandProperty, value); }
        }

        public static readonly BindableProperty OnCameraExceptionCommandProperty = BindableProperty.Create("OnCameraExceptionCommand", typeof(ICommand), typeof(CameraControlView), null, BindingMode.OneWay);
        public ICommand OnCameraExceptionCommand
        {
            get { return (ICommand)GetValue(OnCameraExceptionCommandProperty); }
            set { SetValue(OnCameraExceptionCommandProperty, value); }
        }
    }
}
