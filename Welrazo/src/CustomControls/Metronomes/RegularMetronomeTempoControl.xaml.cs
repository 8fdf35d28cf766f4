/*
 * Holds a bindable integer tempo, 120 by default, and a bindable command for a reusable
 * Xamarin.Forms view, with two event handlers that move the tempo by the configured step, always
 * through the range-checked Tempo setter.
 */
using System;
using System.Windows.Input;
using Welrazo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.Metronomes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegularMetronomeTempoControl : ContentView
    {
        /// <summary>
        /// With no change callback, values written straight through SetValue, as bindings do, skip
        /// the range check in the Tempo setter.
        /// </summary>
        public static readonly BindableProperty TempoProperty =
            BindableProperty.Create(nameof(Tempo), typeof(int), typeof(RegularMetronomeTempoControl), 120,
                propertyChanged: null);

        public static readonly BindableProperty WheelPickerLongTappedCommandProperty =
            BindableProperty.Create(nameof(WheelPickerLongTappedCommand), typeof(ICommand),
                typeof(RegularMetronomeTempoControl));


        public int Tempo
        {
            get => Convert.ToInt32(GetValue(TempoProperty));
            set
            {
                if (StaticHelpers.IsTempoInRange(value))
                    SetValue(TempoProperty, value);
            }
        }

        public ICommand WheelPickerLongTappedCommand
        {
            get => (ICommand)GetValue(WheelPickerLongTappedCommandProperty);
            set => SetValue(WheelPickerLongTappedCommandProperty, value);
        }

        public RegularMetronomeTempoControl()
        {
            InitializeComponent();
            // The inner layout binds to this control, not to the inherited page context, so its
            // bindings resolve Tempo and the command here.
            LayoutChangeTempo.BindingContext = this;
        }


        private void SubtractTempo(object sender, EventArgs e)
        {
            // The step is not clamped: a result that IsTempoInRange rejects leaves Tempo
            // unchanged.
            if (Tempo > 30) Tempo -= StaticValues.Settings.MetronomeBpmChangeStep;
        }

        private void AddTempo(object sender, EventArgs e)
        {
            if (Tempo < 400) Tempo += StaticValues.Settings.MetronomeBpmChangeStep;
        }
    }
}
