#nullable enable
using System.Windows.Input;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PlaylistEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAudioTrackMetronomeDialog : AnimatedDialogBase
    {
        public AudioTrackMetronomeSettingsViewModel AudioTrackMetronomeSettingsViewModel
        {
            get => (AudioTrackMetronomeSettingsViewModel)GetValue(AudioTrackMetronomeSettingsViewModelProperty);
            set => SetValue(AudioTrackMetronomeSettingsViewModelProperty, value);
        }

        public ICommand OkTappedCommand
        {
            get => (ICommand)GetValue(OkTappedCommandProperty);
            set => SetValue(OkTappedCommandProperty, value);
        }

        public ICommand CancelTappedCommand
        {
            get => (ICommand)GetValue(CancelTappedCommandProperty);
            set => SetValue(CancelTappedCommandProperty, value);
        }

        /// <summary>
        /// The dialog slides downward when hidden.
        /// </summary>
        public EditAudioTrackMetronomeDialog() : base(HideDirection.Down)
        {
            InitializeComponent();

            // Only the root grid binds to the dialog itself, so its XAML can reach the bindable
            // properties directly.
            GridRoot.BindingContext = this;
        }

        /// <summary>
        /// Async void override: the dismissal is awaited here but callers of OnPropertyChanged
        /// cannot observe it, and an exception from DismissDialog is not caught here.
        /// </summary>
        protected override async void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Any change of the settings view model closes the dialog, but only while it sits
            // inside an AnimatedDialogContainerView.
            if (propertyName == nameof(AudioTrackMetronomeSettingsViewModel)
                && Parent is AnimatedDialogContainerView container)
            {
                await container.DismissDialog();
            }
        }
    }
}
