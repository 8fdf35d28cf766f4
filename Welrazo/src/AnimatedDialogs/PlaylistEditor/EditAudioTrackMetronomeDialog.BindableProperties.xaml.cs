/*
 * Declares the metronome-settings dialog's bindable properties and uses changes to the settings
 * view model to show or hide it. Outside a container, a non-null value notifies first and then
 * animates open over 300 ms, while null animates closed first and notifies afterwards. Every other
 * property name goes straight to the base handler.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PlaylistEditor
{
    public partial class EditAudioTrackMetronomeDialog : AnimatedDialogBase
    {
        /// <summary>
        /// Changes to this value decide whether the dialog opens or closes in OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty AudioTrackMetronomeSettingsViewModelProperty = BindableProperty.Create(
            nameof(AudioTrackMetronomeSettingsViewModel),
            typeof(AudioTrackMetronomeSettingsViewModel),
            typeof(EditAudioTrackMetronomeDialog),
            default(AudioTrackMetronomeSettingsViewModel),
            BindingMode.OneWay);

        /// <summary>
        /// The OK and Cancel commands are plain one-way slots, and the handler below treats their
        /// changes like any other property.
        /// </summary>
        public static readonly BindableProperty OkTappedCommandProperty = BindableProperty.Create(
            nameof(OkTappedCommand),
            typeof(ICommand),
            typeof(EditAudioTrackMetronomeDialog),
            default(ICommand),
            BindingMode.OneWay);

        public static readonly BindableProperty CancelTappedCommandProperty = BindableProperty.Create(
            nameof(CancelTappedCommand),
            typeof(ICommand),
            typeof(EditAudioTrackMetronomeDialog),
            default(ICommand),
            BindingMode.OneWay);

        /// <summary>
        /// Being async void, callers cannot await the open or close, and exceptions surface on the
        /// synchronization context.
        /// </summary>
        protected override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The settings name is held back here so each branch below can notify at its own point
            // relative to the animation.
            if (propertyName != nameof(AudioTrackMetronomeSettingsViewModel))
            {
                base.OnPropertyChanged(propertyName);
            }

            // Any change of the settings view model closes the dialog while it sits inside an
            // AnimatedDialogContainerView, which then governs its showing. An exception from
            // DismissDialog is not caught here.
            if (propertyName == nameof(AudioTrackMetronomeSettingsViewModel)
                && Parent is AnimatedDialogContainerView container)
            {
                base.OnPropertyChanged(propertyName);
                await container.DismissDialog();
            }
            else if (propertyName == nameof(AudioTrackMetronomeSettingsViewModel))
            {
                if (AudioTrackMetronomeSettingsViewModel != null)
                {
                    base.OnPropertyChanged(propertyName);

                    // Open the dialog from code
                    await this.OpenDialog(transitionTimeMs: 300).ConfigureAwait(continueOnCapturedContext: true);
                }
                else
                {
                    // Close the dialog from code
                    await this.CloseDialog(transitionTimeMs: 300).ConfigureAwait(continueOnCapturedContext: true);

                    // Listeners see the null value only once the close animation has finished.
                    base.OnPropertyChanged(propertyName);

                }
            }
        }
    }
}
