/*
 * Builds a settings panel that slides out to the right and raises OnPanelClosed when its hide
 * control is clicked. The constructor fills every seconds/bars picker, including the iOS and UWP
 * variants, from one shared unit list. Each entry handler strips dots and commas, parses the text
 * as an integer, clamps it into a range, and writes it back. If parsing throws, the handler leaves
 * the text as typed. The random tempo minimum and maximum are corrected against each other's
 * current text so that the minimum stays below the maximum. On Android, bottom entries slide the
 * whole dialog up while they have focus.
 */
namespace Welrazo.AnimatedDialogs
{
    using System;
    using System.Collections.Generic;
    using Welrazo.Helpers;
    using Welrazo.Strings;
    using FormsHelper.Controls;
    using Shared.CustomRenderers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PracticeModeSettingsDialog : AnimatedDialogBase
    {
        /// <summary>
        /// Trigger entries are clamped to 1–1000 and tempo change entries to 1–100. The note muter
        /// probability reuses the 100 maximum but uses 0 as its floor.
        /// </summary>
        private const int MaximumTriggerValue = 1000;
        private const int MinimumTriggerValue = 1;
        private const int MaximumTempoChange = 100;
        private const int MinimumTempoChange = 1;
        /// <summary>
        /// Index 0 is seconds and index 1 is bars, in the order the constructor adds them. All
        /// fifteen pickers are given this same list instance.
        /// </summary>
        private List<string> _tempoChangeUnits;

        /// <summary>
        /// Raised with null event args. The dialog does not hide itself here; subscribers decide
        /// what happens on close.
        /// </summary>
        public event EventHandler OnPanelClosed;

        public PracticeModeSettingsDialog() : base(HideDirection.Right)
        {
            InitializeComponent();

            _tempoChangeUnits = new List<string>() { AppResources.PracticeModeSeconds, AppResources.PracticeModeBars };

            PickerIncreaseSecondsBars.ItemsSource = _tempoChangeUnits;
            PickerIncreaseSecondsBarsIOS.ItemsSource = _tempoChangeUnits;
            PickerIncreaseSecondsBarsUWP.ItemsSource = _tempoChangeUnits;
            PickerDecreaseSecondsBars.ItemsSource = _tempoChangeUnits;
            PickerDecreaseSecondsBarsIOS.ItemsSource = _tempoChangeUnits;
            PickerDecreaseSecondsBarsUWP.ItemsSource = _tempoChangeUnits;
            PickerRandomTempoBars.ItemsSource = _tempoChangeUnits;
            PickerRandomTempoBarsIOS.ItemsSource = _tempoChangeUnits;
            PickerRandomTempoBarsUWP.ItemsSource = _tempoChangeUnits;
            PickerMuteTrigger.ItemsSource = _tempoChangeUnits;
            PickerMuteTriggerIOS.ItemsSource = _tempoChangeUnits;
            PickerMuteTriggerUWP.ItemsSource = _tempoChangeUnits;
            PickerMuteDuration.ItemsSource = _tempoChangeUnits;
            PickerMuteDurationIOS.ItemsSource = _tempoChangeUnits;
            PickerMuteDurationUWP.ItemsSource = _tempoChangeUnits;
        }

        private void HideChangeMenuClicked(object sender, EventArgs e)
        {
            OnPanelClosed?.Invoke(this, null);
        }

        private void TempoModifierEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var senderEntry = sender as Entry;
            StaticHelpers.RemoveEntryDotsAndCommas(senderEntry);

            try
            {
                // Empty or non-numeric text makes Convert.ToInt32 throw, and the empty catch below
                // leaves the entry unchanged. Null text converts to 0 and is raised to 1. For
                // example, "250" becomes "100".
                var numericValue = Convert.ToInt32(senderEntry.Text);
                numericValue = numericValue > MaximumTempoChange ? MaximumTempoChange : numericValue;
                numericValue = numericValue < MinimumTempoChange ? MinimumTempoChange : numericValue;

                senderEntry.Text = numericValue.ToString();
            }
            catch (Exception) { }
        }

        private void TempoModifierTriggerValueEntry_Completed(object sender, EventArgs e)
        {
            var senderEntry = sender as Entry;
            StaticHelpers.RemoveEntryDotsAndCommas(senderEntry);

            try
            {
                // For example, "5000" is cut to "1000" and "0" is raised to "1".
                var numericValue = Convert.ToInt32(senderEntry.Text);
                numericValue = numericValue > MaximumTriggerValue ? MaximumTriggerValue : numericValue;
                numericValue = numericValue < MinimumTriggerValue ? MinimumTriggerValue : numericValue;

                senderEntry.Text = numericValue.ToString();
            }
            catch (Exception) { }
        }

        private void RandomTempoMinimum_Unfocused(object sender, FocusEventArgs e)
        {
            var senderEntry = sender as Entry;
            StaticHelpers.RemoveEntryDotsAndCommas(senderEntry);

            try
            {
                var inputMinimum = Convert.ToInt32(senderEntry.Text);
                var inputMaximum = Convert.ToInt32(EntryRandomMaximumTempo.Text);

                // The shared helper first adjusts the value by reference. Then the minimum is
                // pulled below the current maximum entry; unparsable maximum text throws and skips
                // both steps.
                StaticHelpers.CorrectMaximumMinimumTempoValues(ref inputMinimum);
                CorrectMinimumRandomTempo(ref inputMinimum, inputMaximum);

                senderEntry.Text = inputMinimum.ToString();
            }
            catch (Exception) { }

            // Runs even when parsing failed, so the Android slide-back always happens after this
            // entry loses focus.
            BottomEntry_Unfocused(null, null);
        }

        private void RandomTempoMaximum_Unfocused(object sender, FocusEventArgs e)
        {
            var senderEntry = sender as Entry;
            StaticHelpers.RemoveEntryDotsAndCommas(senderEntry);

            try
            {
                var inputMaximum = Convert.ToInt32(senderEntry.Text);
                var inputMinimum = Convert.ToInt32(EntryRandomMinimumTempo.Text);

                StaticHelpers.CorrectMaximumMinimumTempoValues(ref inputMaximum);
                CorrectMaximumRandomTempo(ref inputMaximum, inputMinimum);

                senderEntry.Text = inputMaximum.ToString();
            }
            catch (Exception) { }

            BottomEntry_Unfocused(null, null);
        }

        private void CorrectMinimumRandomTempo(ref int tempo, int maximumTempo)
        {
            // Traced: a minimum of 400 becomes 399. Then, with a maximum of 120, a minimum of 150
            // becomes 119. After the second line the minimum is always strictly below the maximum.
            tempo = tempo == 400 ? 399 : tempo;
            tempo = tempo >= maximumTempo ? (maximumTempo - 1) : tempo;
        }

        private void CorrectMaximumRandomTempo(ref int tempo, int minimumTempo)
        {
            tempo = tempo == 30 ? 31 : tempo;
            // Traced: a maximum of 30 becomes 31. Then, with a minimum of 120, a maximum of 100
            // becomes 121, keeping the maximum strictly above the minimum.
            tempo = tempo <= minimumTempo ? (minimumTempo + 1) : tempo;
        }

        private void NoteMuterProbabilityEntry_Completed(object sender, EventArgs e)
        {
            var senderEntry = sender as Entry;
            StaticHelpers.RemoveEntryDotsAndCommas(senderEntry);

            try
            {
                var numericValue = Convert.ToInt32(senderEntry.Text);
                numericValue = numericValue > MaximumTempoChange ? MaximumTempoChange : numericValue;
                // Zero is allowed here, unlike the tempo change entries, so "-5" becomes "0" and
                // "150" becomes "100".
                numericValue = numericValue < 0 ? 0 : numericValue;

                senderEntry.Text = numericValue.ToString();
            }
            catch (Exception) { }
        }

        private async void BottomEntry_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Keeps the horizontal position and lifts the dialog by its height divided by 3.5.
                // For example, a height of 700 moves it to -200 over 250 ms, linearly.
                await this.TranslateTo(this.TranslationX, -this.Height / 3.5, 250, Easing.Linear);
            }
        }

        private async void BottomEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Undoes the lift from BottomEntry_Focused by returning vertical translation to 0.
                await this.TranslateTo(this.TranslationX, 0, 250, Easing.Linear);
            }
        }
    }
}
