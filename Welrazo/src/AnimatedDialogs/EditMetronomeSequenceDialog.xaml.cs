using FormsHelper.Controls;
using System;
using System.Linq;
using Welrazo.Timing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.Helpers;
using Welrazo.ViewModels.PlaylistEditing;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMetronomeSequenceDialog : AnimatedDialogBase
    {
        public event EventHandler OnCancelClicked;
        public event EventHandler OnOkClicked;

        private IMetronome _metronome;
        public EditMetronomeSequenceDialog() : base(HideDirection.Random)
        {
            InitializeComponent();
            _metronome = Helpers.DependencyResolver.LocalGetMetronome();
            // Every looped bar stops the metronome, so a preview plays exactly one bar and then
            // ends by itself.
            _metronome.OnBarLooped += Metronome_OnBarLooped;
            TimeSignatureControl.OpenDialog().ConfigureAwait(true);
        }

        /// <summary>
        /// Stops the metronome if it's currently playing.
        /// </summary>
        private void Metronome_OnBarLooped(object sender, EventArgs e)
        {
            if (_metronome.IsWorking)
            {
                _metronome.StartStopMetronome();
            }
        }

        /// <summary>
        /// This event handler is fired when the cancel AnimatedButton is clicked.
        /// When it is fired, OnCancelClicked event is invoked.
        /// </summary>
        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Starts or stops preview playback of 1 bar with the current metronome settings.
        /// </summary>
        private void OnPlayOneBarButtonClicked(object sender, EventArgs e)
        {
            if (_metronome.IsWorking)
            {
                _metronome.StartStopMetronome();
            }
            else
            {
                var viewModel = BindingContext as EditMetronomeSequenceViewModel;
                // IsWorking is checked again after the cast, so only a stopped metronome gets the
                // new settings and is started.
                if (viewModel != null && !_metronome.IsWorking)
                {
                    // The settings are copied from the view model on each start, so the preview
                    // uses the latest edits.
                    _metronome.MeterNumerator = viewModel.MeterNumerator;
                    _metronome.MeterDenominator = viewModel.MeterDenominator;
                    _metronome.Tempo = viewModel.Tempo;
                    _metronome.BeatPattern = viewModel.BeatPattern;
                    // StartStopMetronome toggles the state. Every call site checks IsWorking first
                    // so that it starts or stops as intended.
                    _metronome.StartStopMetronome();
                }
            }
        }

        /// <summary>
        /// This event handler is fired when the OK AnimatedButton is clicked.
        /// When it is fired, OnOkClicked event is invoked.
        /// </summary>
        private void OnOkButtonClicked(object sender, EventArgs e)
        {
            OnOkClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Changes the 'RepeatUntil' value of the view model once an entry is completed.
        /// This entry represents the index of the last bar in a sequence.
        /// </summary>
        private void RepeatUntil_EntryCompleted(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;
            EditMetronomeSequenceViewModel viewModel = BindingContext as EditMetronomeSequenceViewModel;

            // Dots and commas are removed before parsing, so "3.5" is read as 35, not rejected.
            StaticHelpers.RemoveEntryDotsAndCommas(entry);
            if (viewModel != null)
            {
                try
                {
                    // Convert.ToInt32 throws on text that is not a whole number or overflows
                    // Int32. The empty catch then leaves the text unchanged.
                    int enteredValue = Convert.ToInt32(entry.Text);
                    // Clamps the last bar to at least one past this step's starting bar, so the
                    // sequence covers one or more bars. For example, BarNumber 4 and an entry of 2
                    // become 5.
                    int questionedValue = Math.Max(viewModel.BarNumber + 1, enteredValue);
                    entry.Text = questionedValue.ToString();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Clamps the number of loops entered in the entry to at least 1.
        /// </summary>
		private void LoopCount_EntryCompleted(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;
            EditMetronomeSequenceViewModel viewModel = BindingContext as EditMetronomeSequenceViewModel;

            Helpers.StaticHelpers.RemoveEntryDotsAndCommas(entry);

            if (viewModel != null)
            {
                try
                {
                    int enteredValue = Convert.ToInt32(entry.Text);
                    // Zero or negative loop counts become 1. Text that fails to parse is left as
                    // typed by the empty catch below.
                    int questionedValue = Math.Max(1, enteredValue);

                    entry.Text = questionedValue.ToString();
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Deletes the _metronome diodes
        /// </summary>
        public void DisposeMetronomeDiodesView()
        {
            MetronomeDiodes.Dispose();
        }

        /// <summary>
        /// Stops a running preview. It does nothing if the metronome is idle, so it can be called
        /// on any close path.
        /// </summary>
        public void StopMetronomePreviewIfWorking()
        {
            if (_metronome.IsWorking)
            {
                _metronome.StartStopMetronome();
            }
        }

        /// <summary>
        /// Moves the view up if the entry focused is in the bottom half of the screen.
        /// </summary>
		private async void BottomEntryFocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android only, the dialog moves up by half its height so the bottom entries
                // stay visible while the keyboard is open.
                await this.TranslateTo(TranslationX, -Height / 2.0, 250, Easing.Linear);
            }
        }

        /// <summary>
        /// Moves the view back when an entry in the bottom half goes out of focus.
        /// </summary>
		private async void BottomEntryUnfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Returns the dialog to its resting vertical position. This must match the offset
                // used when the entry gained focus.
                await this.TranslateTo(TranslationX, 0, 250, Easing.Linear);
            }
        }
    }
}
