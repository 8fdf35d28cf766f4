/*
 * Shows one row of a metronome sequence list, with bar number, meter, tempo and loop count held as
 * bindable properties a parent can bind to. Tempo, the meter pair and Loops each have a read-only
 * string companion formatted for display. The inner grid binds to this control itself, so any
 * change must also raise notifications for those companions. Both the CLR setters and a
 * PropertyChanged handler raise them, and the handler also fades the row when IsVisible changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MetronomeSequenceListRow : ContentView
	{
		/// <summary>
		/// BarNumber and MetronomeLength have no derived string, so their setters notify only
		/// themselves.
		/// </summary>
		public int BarNumber
		{
			get
			{
				return Convert.ToInt32(GetValue(BarNumberProperty));
			}
			set
			{
				SetValue(BarNumberProperty, value);
				OnPropertyChanged("BarNumber");
			}
		}
		public static readonly BindableProperty
			BarNumberProperty = BindableProperty.Create(
			propertyName: "BarNumber",
			returnType: typeof(int),
			declaringType: typeof(MetronomeSequenceState),
			defaultValue: 1,
			defaultBindingMode: BindingMode.OneWay);

		public int MetronomeLength
		{
			get
			{
				return Convert.ToInt32(GetValue(MetronomeLengthProperty));
			}
			set
			{
				SetValue(MetronomeLengthProperty, value);
				OnPropertyChanged("MetronomeLength");
			}
		}
		public static readonly BindableProperty
			MetronomeLengthProperty = BindableProperty.Create(
			propertyName: "MetronomeLength",
			returnType: typeof(int),
			declaringType: typeof(MetronomeSequenceState),
			defaultValue: 1,
			defaultBindingMode: BindingMode.OneWay);

		public int BeatsPerBar
        {
			get
			{
				return Convert.ToInt32(GetValue(BeatsPerBarProperty));
			}
			set
			{
				SetValue(BeatsPerBarProperty, value);
				OnPropertyChanged("BeatsPerBar");
				// MeterString reads both BeatsPerBar and BarBase, so a change to either one must
				// refresh it.
				OnPropertyChanged("MeterString");
			}
        }
		public static readonly BindableProperty 
			BeatsPerBarProperty = BindableProperty.Create(
			propertyName: "BeatsPerBar",
			returnType: typeof(int),
			declaringType: typeof(MetronomeSequenceState),
			defaultValue: 8,
			defaultBindingMode: BindingMode.OneWay);

		public int BarBase
		{
			get
			{
				return Convert.ToInt32(GetValue(BarBaseProperty));
			}
			set
			{
				SetValue(BarBaseProperty, value);
				OnPropertyChanged("BarBase");
				OnPropertyChanged("MeterString");
			}
		}
		public static readonly BindableProperty 
			BarBaseProperty = BindableProperty.Create(
			propertyName: "BarBase",
			returnType: typeof(int),
			declaringType: typeof(MetronomeSequenceState),
			defaultValue: 8,
			defaultBindingMode: BindingMode.OneWay);

		public int Tempo
		{
			get
			{
				return Convert.ToInt32(GetValue(TempoProperty));
			}
			set
			{
				SetValue(TempoProperty, value);
				OnPropertyChanged("Tempo");
				OnPropertyChanged("TempoString");
			}
		}
		public static readonly BindableProperty 
			TempoProperty = BindableProperty.Create(
			propertyName: "Tempo",
			returnType: typeof(int),
			declaringType: typeof(MetronomeSequenceState),
			defaultValue: 120,
			defaultBindingMode: BindingMode.OneWay);

		public int Loops
		{
			get
			{
				return Convert.ToInt32(GetValue(LoopsProperty));
			}
			set
			{
				SetValue(LoopsProperty, value);
				OnPropertyChanged("Loops");
				OnPropertyChanged("LoopsString");
			}
		}
		public static readonly BindableProperty
			LoopsProperty = BindableProperty.Create(
			propertyName: "Loops",
			returnType: typeof(int),
			declaringType: typeof(MetronomeSequenceState),
			defaultValue: 32,
			defaultBindingMode: BindingMode.OneWay);

		public string TempoString
        {
			get
            {
				// For example, a Tempo of 120 gives "120 BPM".
				return String.Format("{0} BPM", Tempo);
            }
        }
		public string MeterString
		{
			get
			{
				// With the defaults of 8 and 8, this yields "8 / 8".
				return String.Format("{0} / {1}", BeatsPerBar, BarBase);
			}
		}
		public string LoopsString
		{
			get
			{
				// 999 is the largest count shown as a number: 32 gives "32 x", and 1000 or more
				// shows the infinity sign. Zero and negative values also take this branch.
				if(Loops <= 999)
                {
					return String.Format("{0} x", Loops);
                }
				else
                {
					return "∞";
                }

			}
		}
		public MetronomeSequenceListRow()
        {
			InitializeComponent();

			// The grid binds to this control, so the XAML reads these properties directly. The
			// ContentView's own BindingContext stays inherited, so outer bindings to Tempo and the
			// rest still resolve against the parent's data.
			GridRoot.BindingContext = this;

			// SetValue raises PropertyChanged too, so every change, including one applied by a
			// binding, reaches the handler below.
			PropertyChanged += MetronomeSequenceState_PropertyChanged;

		}

		void MetronomeSequenceState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsVisible")
            {
				if(IsVisible)
                {
					// FadeTo animates Opacity over 500 ms. Its task isn't awaited, so the handler
					// returns at once.
					this.FadeTo(1, 500, Easing.SpringIn);
                }
				else
                {
					this.FadeTo(0, 500, Easing.SpringOut);
                }
            }

			// Bindings call SetValue and skip the CLR setters, so these branches re-raise the
			// derived string names for values that arrive that way.
			if(e.PropertyName == "BeatsPerBar")
            {
				OnPropertyChanged("MeterString");
            }

			if(e.PropertyName == "BarBase")
            {
				OnPropertyChanged("MeterString");
            }

			if (e.PropertyName == "Tempo")
            {
				OnPropertyChanged("TempoString");
            }

			if (e.PropertyName == "Loops")
			{
				OnPropertyChanged("LoopsString");
			}
		}
	}
}
