/*
 * Lets the user edit a metronome marker bound as a MetronomeListItemViewModel and hear its name
 * spoken. The play button works only after InitializeSpeechEngine has run, and DisposeSpeechEngine
 * clears the engine again. OK and Cancel only raise events, with null event args, for the owner to
 * handle. On Android the dialog slides up while the bottom entry has focus.
 */
using System;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.ViewModels.PlaylistEditing;
using FormsHelper.Controls;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMetronomeMarkerDialog : AnimatedDialogBase
    {
        /// <summary>
        /// Stays null until InitializeSpeechEngine runs, and again after DisposeSpeechEngine; while
        /// it is null, the play button does nothing.
        /// </summary>
        private ISpeechEngine _speechEngine;

        public event EventHandler OnCancelClicked;
        public event EventHandler OnOkClicked;

        public EditMetronomeMarkerDialog() : base(default(HideDirection))
        {
            InitializeComponent();
        }

        #region EventHandlers

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            this.OnCancelClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Speaks only when the binding context is a MetronomeListItemViewModel, the engine exists
        /// and the marker name is not blank.
        /// </summary>
        private void OnPlayMarkerButtonClicked(object sender, EventArgs e)
        {
            MetronomeListItemViewModel markerModel = this.BindingContext as MetronomeListItemViewModel;
            if (markerModel != null && this._speechEngine != null && !string.IsNullOrEmpty(markerModel.MarkerName))
            {
                if (!string.IsNullOrWhiteSpace(markerModel.MarkerName))
                {
                    this._speechEngine.Speak(markerModel.MarkerName);
                }
            }
        }

        private void OnOkButtonClicked(object sender, EventArgs e)
        {
            this.OnOkClicked?.Invoke(this, null);
        }

        #endregion

        /// <summary>
        /// Locale and pan are set before Initialize is called. Left balance maps to pan -1, Right
        /// to 1, and any other setting to centre 0.
        /// </summary>
        public void InitializeSpeechEngine()
        {
            this._speechEngine = DependencyResolver.GetSpeechEngine();
            this._speechEngine.SetLocale(Strings.AppResources.Culture.Name);

            switch (StaticValues.Settings.MetronomeSoundBalance)
            {
                case MetronomeSoundBalance.Left:
                    this._speechEngine.Pan = -1;
                    break;
                case MetronomeSoundBalance.Right:
                    this._speechEngine.Pan = 1;
                    break;
                default:
                    this._speechEngine.Pan = 0;
                    break;
            }
            this._speechEngine.Initialize();
        }

        /// <summary>
        /// Also works when the engine was never created, because of the null-conditional call.
        /// </summary>
        public void DisposeSpeechEngine()
        {
            this._speechEngine?.Dispose();
            this._speechEngine = null;
        }

        async void BottomEntryFocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Keeps the horizontal offset and lifts the dialog by a third of its height over
                // 250 ms; for example, a height of 600 moves it to -200.
                await this.TranslateTo(this.TranslationX, -this.Height / 3, 250, Easing.Linear);
            }
        }

        async void BottomEntryUnfocused(object sender, FocusEventArgs e)
        {
            // shift the whole thing back down
            if (Device.RuntimePlatform == Device.Android)
            {
                await this.TranslateTo(this.TranslationX, 0, 250, Easing.Linear);
            }
        }

        /// <summary>
        /// Does nothing if the binding context is not a MetronomeListItemViewModel.
        /// </summary>
        public void ReleaseResources()
        {
            (this.BindingContext as MetronomeListItemViewModel)?.ReleaseAudioPlayer();
        }
    }
}
