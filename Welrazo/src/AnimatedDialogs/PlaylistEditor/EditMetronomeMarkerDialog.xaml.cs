/*
 * Drives the dialog's open and close from assignments to its marker view model. A non-null value
 * starts the speech engine, prepares either an audio player or a bar-based metronome player, and
 * then animates the dialog open. A null value releases those resources, animates the dialog
 * closed, and only then raises the change notification.
 */
using Welrazo.Interfaces;
using Welrazo.Models;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper;
using FormsHelper.Controls;
using System;
using System.Linq;
using System.Windows.Input;
using Welrazo.MetronomeAudioTrack.Engine;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PlaylistEditor
{
    public partial class EditMetronomeMarkerDialog : AnimatedDialogBase
    {
        #region Bindable Properties
        public static readonly BindableProperty MetronomeMarkerViewModelProperty = BindableProperty.Create(nameof(MetronomeMarkerViewModel), typeof(MetronomeMarkerViewModel), typeof(EditMetronomeMarkerDialog));

        public static readonly BindableProperty OkTappedCommandProperty = BindableProperty.Create(nameof(OkTappedCommand), typeof(ICommand), typeof(EditMetronomeMarkerDialog));

        public static readonly BindableProperty CancelTappedCommandProperty = BindableProperty.Create(nameof(CancelTappedCommand), typeof(ICommand), typeof(EditMetronomeMarkerDialog));

        #endregion

        protected override async void OnPropertyChanged(string propertyName = null)
        {
            // Other properties are forwarded at once. The base notification for the marker view
            // model is deferred until setup finishes on open, or until the close animation ends.
            if (propertyName != nameof(MetronomeMarkerViewModel))
            {
                base.OnPropertyChanged(propertyName);
            }

            if (propertyName == nameof(MetronomeMarkerViewModel))
            {
                // This re-enters this override with a different name, so it takes the plain
                // forwarding path above.
                OnPropertyChanged(nameof(DialogTitle));
                if (MetronomeMarkerViewModel != null)
                {
                    base.OnPropertyChanged(propertyName);

                    // The flags are cached because on close the view model is already null, and
                    // they alone decide what gets released.
                    _isAudioTrackSession = MetronomeMarkerViewModel.IsAudioTrack;
                    _isAudioTrackMetronomeSession = MetronomeMarkerViewModel.IsAudioTrackMetronome;

                    InitializeSpeechEngine();

                    // If both flags are set, the audio-track path wins.
                    if (_isAudioTrackSession)
                    {
                        PrepareAudioPlayerButtons();

                        PrepareAudioPlayer();                        
                    }
                    else if (_isAudioTrackMetronomeSession)
                    {
                        PrepareAudioPlayerButtons();

                        PrepareAudioTrackMetronomePlayer();

                        // The length counts loops across all sequences; loop counts 4 and 8 give
                        // 16.
                        TrackLength = MetronomeMarkerViewModel.SourceMetronome.MetronomeSequences.Sum(s => s.LoopCount);
                        TrackPosition = MetronomeMarkerViewModel?.MarkerPosition ?? 1;

                        // Starts the player at the marker's bar.
                        AudioTrackMetronomePlayer.CurrentMetronomeBar = TrackPosition;
                    }

                    await OpenDialog(300);

                }
                else
                {
                    DisposeSpeechEngine();

                    if (_isAudioTrackSession)
                    {
                        ReleaseAudioPlayer();                    
                    }
                    else if (_isAudioTrackMetronomeSession)
                    {
                        ReleaseAudioTrackMetronomePlayer();                        
                    }

                    // Binding consumers see the null value only after the close animation
                    // completes.
                    await CloseDialog(300);

                    base.OnPropertyChanged(propertyName);
                }
            }
        }
    }
}
