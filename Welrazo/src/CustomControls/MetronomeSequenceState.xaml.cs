/*
 * Shows the state of a metronome sequence: the position, length, meter, tempo, loop counts and
 * audio-track flag as bindable values, plus display strings and an infinite-length flag derived
 * from them for its XAML grid. The grid binds to the control itself, while the control's own
 * bindable properties take their values from outside. Bindings write through SetValue and skip the
 * CLR setters, so the PropertyChanged handler re-raises the derived names; the setters also raise
 * them for assignments made in code. A separate diode view can be added to or removed from the top
 * grid row, always on the main thread. Opacity fades in or out when visibility changes.
 */
using FormsHelper.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.MarkupExtensions;
using Welrazo.Views;
using System.ComponentModel;
using Welrazo.Converters;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeSequenceState : ContentView
    {
        #region Bindable Propertys

        /// <summary>
        /// Defaults to 1. Like the other int getters, the stored value is read back through
        /// Convert.ToInt32.
        /// </summary>
        public static readonly BindableProperty CurrentPositionProperty =
           BindableProperty.Create("CurrentPosition", typeof(int), typeof(MetronomeSequenceState), 1,
               BindingMode.OneWay);
        public int CurrentPosition
        {
            get { return Convert.ToInt32(GetValue(CurrentPositionProperty)); }
            set
            {
                SetValue(CurrentPositionProperty, value);
                OnPropertyChanged("CurrentPosition");
            }
        }

        /// <summary>
        /// Values above 999 count as endless for IsInfiniteMetronome. The default is 1.
        /// </summary>
        public static readonly BindableProperty MetronomeLengthProperty =
            BindableProperty.Create("MetronomeLength", typeof(int), typeof(MetronomeSequenceState), 1,
                BindingMode.OneWay);
        public int MetronomeLength {
            get { return Convert.ToInt32(GetValue(MetronomeLengthProperty)); }
            set {
                SetValue(MetronomeLengthProperty, value);

                OnPropertyChanged("MetronomeLength");
                // IsInfiniteMetronome is computed from MetronomeLength, so the slider's IsEnabled
                // binding must be told to re-read it here. IsAudioTrack also feeds it and raises
                // the same notice from the PropertyChanged handler.
                OnPropertyChanged("IsInfiniteMetronome");
            }
        }

        /// <summary>
        /// Numerator of the meter string. The default of 8 over BarBase's default of 8 gives "8 /
        /// 8".
        /// </summary>
        public static readonly BindableProperty BeatsPerBarProperty =
            BindableProperty.Create("BeatsPerBar", typeof(int), typeof(MetronomeSequenceState), 8,
                BindingMode.OneWay);
        public int BeatsPerBar
        {
            get { return Convert.ToInt32(GetValue(BeatsPerBarProperty)); }
            set
            {
                SetValue(BeatsPerBarProperty, value);

                OnPropertyChanged("BeatsPerBar");
                OnPropertyChanged("MeterString");
            }
        }

        public static readonly BindableProperty BarBaseProperty =
            BindableProperty.Create("BarBase", typeof(int), typeof(MetronomeSequenceState), 8,
                BindingMode.OneWay);
        public int BarBase
        {
            get { return Convert.ToInt32(GetValue(BarBaseProperty)); }
            set
            {
                SetValue(BarBaseProperty, value);

                OnPropertyChanged("BarBase");
                OnPropertyChanged("MeterString");
            }
        }

        /// <summary>
        /// The default of 120 shows as "120 BPM" through TempoString.
        /// </summary>
        public static readonly BindableProperty TempoProperty =
            BindableProperty.Create("Tempo", typeof(int), typeof(MetronomeSequenceState), 120,
                BindingMode.OneWay);
        public int Tempo
        {
            get { return Convert.ToInt32(GetValue(TempoProperty)); }
            set
            { 
                SetValue(TempoProperty, value);

                OnPropertyChanged("Tempo");
                OnPropertyChanged("TempoString");
            }
        }

        /// <summary>
        /// Values above 999 make LoopsString show "∞" instead of a count.
        /// </summary>
        public static readonly BindableProperty LoopsProperty =
            BindableProperty.Create("Loops", typeof(int), typeof(MetronomeSequenceState), 32,
                BindingMode.OneWay);
        public int Loops
        {
            get { return Convert.ToInt32(GetValue(LoopsProperty)); }
            set
            {
                SetValue(LoopsProperty, value);

                OnPropertyChanged("Loops");
                OnPropertyChanged("LoopsString");
            }
        }

        /// <summary>
        /// A value of 0 or less leaves the count-in out of LoopsString.
        /// </summary>
        public static readonly BindableProperty CountInLoopsProperty =
            BindableProperty.Create("CountInLoops", typeof(int), typeof(MetronomeSequenceState), default(int),
                BindingMode.OneWay);
        public int CountInLoops
        {
            get { return Convert.ToInt32(GetValue(CountInLoopsProperty)); }
            set
            {
                SetValue(CountInLoopsProperty, value);

                OnPropertyChanged("CountInLoops");
                OnPropertyChanged("LoopsString");
            }
        }

        public static readonly BindableProperty IsAudioTrackProperty =
            BindableProperty.Create("IsAudioTrack", typeof(bool), typeof(MetronomeSequenceState), false,
                BindingMode.OneWay);
        public bool IsAudioTrack
        {
            get { return Convert.ToBoolean(GetValue(IsAudioTrackProperty)); }
            set
            {
                SetValue(IsAudioTrackProperty, value);

                OnPropertyChanged("IsAudioTrack");
            }
        }
        #endregion

        #region Properties

        public string TempoString
        {
            get
            {
                return $"{Tempo} BPM";
            }
        }

        public string MeterString
        {
            get
            {
                return $"{BeatsPerBar} / {BarBase}";
            }
        }

        /// <summary>
        /// Checks run in order, so an endless loop count wins over any count-in. For example, Loops
        /// 1000 gives "∞", Loops 32 with CountInLoops 0 gives "32 x", and Loops 32 with
        /// CountInLoops 2 gives "2+32 x".
        /// </summary>
        public string LoopsString
        {
            get
            {
                if(Loops > 999)
                {
                    return "∞";
                }
                if (CountInLoops <= 0)
                {
                    return $"{Loops} x";
                }
                else
                {
                    return $"{CountInLoops}+{Loops} x";
                }
            }
        }


        /// <summary>
        /// True only when both conditions hold. For example, MetronomeLength 1000 gives true for a
        /// metronome but false once IsAudioTrack is set. A length of exactly 999 is still finite.
        /// </summary>
        public bool IsInfiniteMetronome
        {
            get
            {
                return !IsAudioTrack && MetronomeLength > 999;
            }
        }
        #endregion


        #region Bindable command

        /// <summary>
        /// Holds the command for a slider tap. It has no change callback, so a new value only takes
        /// effect where the XAML binds to it.
        /// </summary>
        public static BindableProperty SliderTappedCommandProperty = BindableProperty.Create(
            propertyName: "SliderTappedCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(Slider),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: null);

        public ICommand SliderTappedCommand
        {
            get { return (ICommand)GetValue(SliderTappedCommandProperty); }
            set { SetValue(SliderTappedCommandProperty, value); }
        }
        #endregion

        /// <summary>
        /// The wiring order follows from InitializeComponent, which must run first so that GridRoot
        /// exists. Only the grid's context is set to this control, so bindings that set this
        /// control's properties from outside still use the context inherited from the parent.
        /// </summary>
        public MetronomeSequenceState()
        {
            InitializeComponent();

            GridRoot.BindingContext = this;

            PropertyChanged += MetronomeSequenceState_PropertyChanged;
        }

        /// <summary>
        /// Null is ignored. The view is placed in row 0, across all three columns, over whatever
        /// else that row holds.
        /// </summary>
        public void AddMetronomeDiodesViewToLayout(MetronomeDiodesView metronomeDiodesView)
        {
            if(metronomeDiodesView != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                 {
                     if (metronomeDiodesView != null)
                     {
                         GridRoot.Children.Add(metronomeDiodesView);
                         Grid.SetRow(metronomeDiodesView, 0);
                         Grid.SetColumnSpan(metronomeDiodesView, 3);
                     }
                 });
            }
        }
        /// <summary>
        /// Disposes the metronomeDiodesView and removes it from the ui
        /// </summary>
        /// <param name="metronomeDiodesView"></param>
        public void RemoveMetronomeDiodeView(MetronomeDiodesView metronomeDiodesView)
        {
            // Like adding, this is queued to the main thread, so an add still pending for the
            // same view runs before this removal.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The view is disposed before it leaves the grid. A null argument passes through
                // without effect, since both steps check for null.
                metronomeDiodesView?.Dispose();

                if (metronomeDiodesView != null)
                {
                    GridRoot.Children.Remove(metronomeDiodesView);
                }
            });
        }

        /// <summary>
        /// Eventhandler that handles the propertychanges 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetronomeSequenceState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A 500 ms opacity animation runs in either direction. Hiding leaves opacity at 0, so
            // the next show fades up from 0 to 1.
            if (e.PropertyName == "IsVisible")
            {
                if (IsVisible)
                {
                    this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    this.FadeTo(0, 500, Easing.SpringOut);
                }
            }

            // This branch and the ones below cover binding-driven changes, which reach SetValue
            // without passing the CLR setters. After a code assignment, the derived name can be
            // raised twice, once by the setter and once here.
            if (e.PropertyName == "BeatsPerBar")
            {
                OnPropertyChanged("MeterString");
            }

            if (e.PropertyName == "BarBase")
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

            if (e.PropertyName == "CountInLoops")
            {
                OnPropertyChanged("LoopsString");
            }

            // Either input can flip the computed flag, so both must refresh it.
            if (e.PropertyName == "MetronomeLength" || e.PropertyName == "IsAudioTrack")
            {
                OnPropertyChanged("IsInfiniteMetronome");
            }
        }
    }
}
