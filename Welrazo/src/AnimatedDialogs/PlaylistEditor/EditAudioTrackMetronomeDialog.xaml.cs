/*
 * Exposes the dialog's bindable properties as typed properties and builds its XAML view, then
 * binds the root grid to the dialog itself. Every setter goes through SetValue, so changing the
 * settings view model triggers the dialog's OnPropertyChanged override, which shows, hides or
 * dismisses it.
 */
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
            // Assigning a model opens the dialog and assigning null closes it, unless it sits in a
            // container view, which dismisses it instead.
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
            // GridRoot is only created by this call, so the binding context can be set only
            // afterwards.
            InitializeComponent();

            // Only the root grid binds to the dialog itself, so its XAML can reach the bindable
            // properties directly.
            GridRoot.BindingContext = this;
        }
    }
}
