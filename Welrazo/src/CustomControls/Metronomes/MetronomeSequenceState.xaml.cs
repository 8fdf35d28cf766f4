/*
 * A Xamarin.Forms view that displays a metronome sequence's meter, loop count, tempo and position
 * from bindable properties that its host sets or binds. The constructor makes the control itself
 * the binding context of its inner grid, so the XAML inside binds to these properties and to three
 * computed read-only properties. Those computed values have no storage, so the view's own
 * PropertyChanged handler raises change notifications for them whenever a property they read
 * changes. A tap on the tempo label is passed on to the host as an event.
 */
using Shared.CustomRenderers;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.Metronomes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeSequenceState : ContentView
    {
        /// <summary>
        /// Raised by TempoLabelTapped with this control as sender and null event args, so handlers
        /// must not read the args.
        /// </summary>
        public event EventHandler OnTempoLabelTapped;

        public static readonly BindableProperty CurrentPositionProperty = BindableProperty.Create(nameof(CurrentPosition), typeof(int), typeof(MetronomeSequenceState), 1, BindingMode.OneWay);
        public int CurrentPosition
        {
            get { return Convert.ToInt32(GetValue(CurrentPositionProperty)); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        public static readonly BindableProperty MetronomeLengthProperty = BindableProperty.Create(nameof(MetronomeLength), typeof(int), typeof(MetronomeSequenceState), 1, BindingMode.OneWay);
        public int MetronomeLength
        {
            get { return Convert.ToInt32(GetValue(MetronomeLengthProperty)); }
            set { SetValue(MetronomeLengthProperty, value); }
        }

        /// <summary>
        /// BeatsPerBar and BarBase both default to 8, so MeterString starts as "8 / 8".
        /// </summary>
        public static readonly BindableProperty BeatsPerBarProperty = BindableProperty.Create(nameof(BeatsPerBar), typeof(int), typeof(MetronomeSequenceState), 8, BindingMode.OneWay);
        public int BeatsPerBar
        {
            get { return Convert.ToInt32(GetValue(BeatsPerBarProperty)); }
            set { SetValue(BeatsPerBarProperty, value); }
        }

        public static readonly BindableProperty BarBaseProperty = BindableProperty.Create(nameof(BarBase), typeof(int), typeof(MetronomeSequenceState), 8, BindingMode.OneWay);
        public int BarBase
        {
            get { return Convert.ToInt32(GetValue(BarBaseProperty)); }
            set { SetValue(BarBaseProperty, value); }
        }

        public static readonly BindableProperty TempoProperty = BindableProperty.Create(nameof(Tempo), typeof(int), typeof(MetronomeSequenceState), 120, BindingMode.OneWay);
        public int Tempo
        {
            get { return Convert.ToInt32(GetValue(TempoProperty)); }
            set { SetValue(TempoProperty, value); }
        }

        public static readonly BindableProperty LoopsProperty = BindableProperty.Create(nameof(Loops), typeof(int), typeof(MetronomeSequenceState), 32, BindingMode.OneWay);
        public int Loops
        {
            get { return Convert.ToInt32(GetValue(LoopsProperty)); }
            set { SetValue(LoopsProperty, value); }
        }

        public static readonly BindableProperty CountInLoopsProperty = BindableProperty.Create(nameof(CountInLoops), typeof(int), typeof(MetronomeSequenceState), 0, BindingMode.OneWay);
        public int CountInLoops
        {
            get { return Convert.ToInt32(GetValue(CountInLoopsProperty)); }
            // A binding writes through SetValue and skips this setter, so the LoopsString refresh
            // here only covers assignments in code; the PropertyChanged handler covers both paths.
            set
            {
                SetValue(CountInLoopsProperty, value);
                OnPropertyChanged(nameof(LoopsString));
            }
        }

        public static readonly BindableProperty IsAudioTrackProperty = BindableProperty.Create(nameof(IsAudioTrack), typeof(bool), typeof(MetronomeSequenceState), false, BindingMode.OneWay);
        public bool IsAudioTrack
        {
            get { return Convert.ToBoolean(GetValue(IsAudioTrackProperty)); }
            set { SetValue(IsAudioTrackProperty, value); }
        }

        public static readonly BindableProperty IsLoopedProperty = BindableProperty.Create(nameof(IsLooped), typeof(bool), typeof(MetronomeSequenceState), false, BindingMode.OneWay);
        public bool IsLooped
        {
            get { return Convert.ToBoolean(GetValue(IsLoopedProperty)); }
            set { SetValue(IsLoopedProperty, value); }
        }

        public static BindableProperty SliderTappedCommandProperty = BindableProperty.Create(nameof(SliderTappedCommand), typeof(ICommand), typeof(MetronomeSequenceState), null);
        public ICommand SliderTappedCommand
        {
            get { return (ICommand)GetValue(SliderTappedCommandProperty); }
            set { SetValue(SliderTappedCommandProperty, value); }
        }

        /// <summary>
        /// Recomputed on every read; refreshed by the handler when BeatsPerBar or BarBase changes.
        /// </summary>
        public string MeterString
        {
            get { return $"{this.BeatsPerBar} / {this.BarBase}"; }
        }

        public string LoopsString
        {
            get
            {
                // Any Loops above 999 shows as "∞", whatever the count-in. Otherwise a count-in
                // wins over IsLooped: Loops 4 with CountInLoops 2 gives "2+4 x" even when looped,
                // while Loops 4 and no count-in gives "4 x (∞)" when looped and "4 x" when not.
                return Loops <= 999
                    ? CountInLoops > 0
                        ? $"{CountInLoops}+{Loops} x"
                        : IsLooped ? $"{Loops} x (∞)" : $"{Loops} x" 
                    : "∞";
            }
        }

        /// <summary>
        /// Audio tracks never count as infinite; a metronome counts as infinite once its length
        /// exceeds 999, the same cutoff LoopsString uses.
        /// </summary>
        public bool IsInfiniteMetronome => !IsAudioTrack && MetronomeLength > 999;

        public MetronomeSequenceState()
        {
            InitializeComponent();
            // Only the inner grid gets this control as its context, so the control's own
            // BindingContext stays free for the host's bindings.
            this.GridRoot.BindingContext = this;
            this.PropertyChanged += MetronomeSequenceState_PropertyChanged;
        }

        /// <summary>
        /// Maps each stored property to the computed properties that read it, so bound labels
        /// update. A new computed property needs its inputs added here.
        /// </summary>
        private void MetronomeSequenceState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BeatsPerBar))
                OnPropertyChanged(nameof(MeterString));

            if (e.PropertyName == nameof(BarBase))
                OnPropertyChanged(nameof(MeterString));

            if (e.PropertyName == nameof(Loops) || e.PropertyName == nameof(IsLooped))
                OnPropertyChanged(nameof(LoopsString));

            if (e.PropertyName == nameof(CountInLoops))
                OnPropertyChanged(nameof(LoopsString));

            if (e.PropertyName == nameof(MetronomeLength) || e.PropertyName == nameof(IsAudioTrack))
                OnPropertyChanged(nameof(IsInfiniteMetronome));

        }

        private void TempoLabelTapped(object sender, EventArgs e)
        {
            // The null-conditional call means a tap with no subscriber does nothing.
            OnTempoLabelTapped?.Invoke(this, null);
        }
    }
}
