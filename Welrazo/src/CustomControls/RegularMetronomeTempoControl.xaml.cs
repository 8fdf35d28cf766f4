/*
 * A tempo editor view whose Tempo bindable property (default 120) changes through step handlers
 * bounded to 30–400 and through an entry whose text is cleaned and corrected when it loses focus.
 */
using Welrazo.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegularMetronomeTempoControl : ContentView
    {
        public static readonly BindableProperty TempoProperty =
            BindableProperty.Create("Tempo", typeof(int), typeof(MetronomeSequenceState), 120, BindingMode.OneWay);

        public int Tempo
        {
            set
            {
                // Values the helper rejects are dropped without notice, so the previous tempo
                // stays.
                if (StaticHelpers.IsTempoInRange(value)) SetValue(TempoProperty, value);
            }
            get
            {
                return Convert.ToInt32(GetValue(TempoProperty));
            }
        }

        public RegularMetronomeTempoControl()
        {
            InitializeComponent();

            // The layout binds to the control itself so its children can bind to Tempo.
            LayoutChangeTempo.BindingContext = this;
        }

        private void SubtractTempo(object sender, EventArgs e)
        {
            // From 31 a tap gives 30; at 30 it does nothing.
            if (Tempo > 30) Tempo--;
        }

        private void AddTempo(object sender, EventArgs e)
        {
            if (Tempo < 400) Tempo++;
        }

        private void InputEntryTempo_Unfocused(object sender, FocusEventArgs e)
        {
            var inputEntryTempo = sender as Entry;
            StaticHelpers.RemoveEntryDotsAndCommas(inputEntryTempo);

            try
            {
                // Non-numeric text throws here, skipping the write-back and leaving the cleaned
                // text in the entry.
                var val = Convert.ToInt32(inputEntryTempo.Text);

                // The helper adjusts val in place through ref before it is shown again.
                StaticHelpers.CorrectMaximumMinimumTempoValues(ref val);

                inputEntryTempo.Text = val.ToString();
            }
            catch (Exception)
            {
                ;
            }
        }
    }
}
