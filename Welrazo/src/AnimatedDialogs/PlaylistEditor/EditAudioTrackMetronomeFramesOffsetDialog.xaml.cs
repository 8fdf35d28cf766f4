/*
 * Shows a dialog whose visibility follows a bindable view model property. Assigning a non-null
 * AudioTrackMetronomeFramesOffsetViewModel opens it, and assigning null closes it. The inner XAML
 * binds to the dialog itself, so it sees that view model and the OK command that the host
 * supplies.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Welrazo.Helpers;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PlaylistEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAudioTrackMetronomeFramesOffsetDialog : AnimatedDialogBase
    {
        /// <summary>
        /// No default value is given, so the property starts null and the dialog stays closed until
        /// a view model is assigned.
        /// </summary>
        public static readonly BindableProperty AudioTrackMetronomeFramesOffsetViewModelProperty =
            BindableProperty.Create(
                nameof(AudioTrackMetronomeFramesOffsetViewModel),
                typeof(AudioTrackMetronomeFramesOffsetViewModel),
                typeof(EditAudioTrackMetronomeFramesOffsetDialog));

        public AudioTrackMetronomeFramesOffsetViewModel AudioTrackMetronomeFramesOffsetViewModel
        {
            get => (AudioTrackMetronomeFramesOffsetViewModel)GetValue(AudioTrackMetronomeFramesOffsetViewModelProperty);
            set => SetValue(AudioTrackMetronomeFramesOffsetViewModelProperty, value);
        }

        public static readonly BindableProperty OkTappedCommandProperty =
            BindableProperty.Create(
                nameof(OkTappedCommand),
                typeof(ICommand),
                typeof(EditAudioTrackMetronomeFramesOffsetDialog));

        public ICommand OkTappedCommand
        {
            get => (ICommand)GetValue(OkTappedCommandProperty);
            set => SetValue(OkTappedCommandProperty, value);
        }

        public EditAudioTrackMetronomeFramesOffsetDialog() : base(HideDirection.DownToUp)
        {
            InitializeComponent();
            // Only GridRoot binds to the dialog, so the inner controls resolve
            // AudioTrackMetronomeFramesOffsetViewModel and OkTappedCommand directly.
            GridRoot.BindingContext = this;
        }

        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Notifications for any other property pass straight through; only the view model's
            // notification is reordered around the animation.
            if (propertyName != nameof(AudioTrackMetronomeFramesOffsetViewModel))
            {
                base.OnPropertyChanged(propertyName);
            }
            if (propertyName == nameof(AudioTrackMetronomeFramesOffsetViewModel))
            {
                if (AudioTrackMetronomeFramesOffsetViewModel != null)
                {
                    // The notification fires before OpenDialog so the bound content is filled in
                    // as the dialog appears.
                    base.OnPropertyChanged(propertyName);
                    await OpenDialog();
                }
                else
                {
                    // The close is awaited before the notification so the old content stays
                    // visible while the dialog animates away.
                    await CloseDialog();
                    base.OnPropertyChanged(propertyName);
                }
            }
        }
    }
}
