/*
 * A Xamarin.Forms row view holds six integer bindable properties, two-way by default, and derives
 * tempo, meter and loop-count display strings from them. Its inner grid binds to the view itself,
 * so the XAML shows these values, while outside code can still bind them through the view's own
 * context. Change notices for the derived strings come from both the CLR setters and a
 * PropertyChanged handler. That way, values pushed by a binding straight into the bindable
 * property also refresh the text. Changes to IsVisible start a half-second fade in or out.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PlaylistEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeSequenceDetailsRow : ContentView
    {
        /// <summary>
        /// Defaults are bar 1, length 1, meter 8/8, tempo 120 and 32 loops.
        /// </summary>
        public static readonly BindableProperty BarNumberProperty =
            BindableProperty.Create("BarNumber", typeof(int), typeof(MetronomeSequenceDetailsRow), 1, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty MetronomeLengthProperty =
            BindableProperty.Create("MetronomeLength", typeof(int), typeof(MetronomeSequenceDetailsRow), 1, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty BeatsPerBarProperty =
            BindableProperty.Create("BeatsPerBar", typeof(int), typeof(MetronomeSequenceDetailsRow), 8, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty BarBaseProperty =
            BindableProperty.Create("BarBase", typeof(int), typeof(MetronomeSequenceDetailsRow), 8, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty TempoProperty =
            BindableProperty.Create("Tempo", typeof(int), typeof(MetronomeSequenceDetailsRow), 120, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty LoopsProperty =
            BindableProperty.Create("Loops", typeof(int), typeof(MetronomeSequenceDetailsRow), 32, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Each getter reads the stored object through Convert.ToInt32, and each setter also raises
        /// notices for any string built from that value.
        /// </summary>
        public int BarNumber { get { return Convert.ToInt32(GetValue(BarNumberProperty)); } set { SetValue(BarNumberProperty, value); OnPropertyChanged("BarNumber"); } }
        public int MetronomeLength { get { return Convert.ToInt32(GetValue(MetronomeLengthProperty)); } set { SetValue(MetronomeLengthProperty, value); OnPropertyChanged("MetronomeLength"); } }
        public int BeatsPerBar { get { return Convert.ToInt32(GetValue(BeatsPerBarProperty)); } set { SetValue(BeatsPerBarProperty, value); OnPropertyChanged("BeatsPerBar"); OnPropertyChanged("MeterString"); } }
        public int BarBase { get { return Convert.ToInt32(GetValue(BarBaseProperty)); } set { SetValue(BarBaseProperty, value); OnPropertyChanged("BarBase"); OnPropertyChanged("MeterString"); } }
        public int Tempo { get { return Convert.ToInt32(GetValue(TempoProperty)); } set { SetValue(TempoProperty, value); OnPropertyChanged("Tempo"); OnPropertyChanged("TempoString"); } }
        public int Loops { get { return Convert.ToInt32(GetValue(LoopsProperty)); } set { SetValue(LoopsProperty, value); OnPropertyChanged("Loops"); OnPropertyChanged("LoopsString"); } }
        public string TempoString { get { return string.Format("{0} BPM", Tempo); } }
        public string MeterString { get { return string.Format("{0} / {1}", BeatsPerBar, BarBase); } }
        /// <summary>
        /// Counts up to 999 print as a number, so 32 gives "32 x", while 1000 or more gives "∞".
        /// </summary>
        public string LoopsString { get { return (Loops <= 999 ? string.Format("{0} x", Loops) : "∞"); } }

        public MetronomeSequenceDetailsRow()
        {
            InitializeComponent();

            // Only the grid is pointed at this view, so the view's own BindingContext stays free
            // for the parent's data.
            GridRoot.BindingContext = this;

            PropertyChanged += MetronomeSequenceDetailsRow_PropertyChanged;
        }

        private void MetronomeSequenceDetailsRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // FadeTo is started without awaiting, so the handler returns while the opacity change
            // runs.
            if (e.PropertyName == "IsVisible")
            {
                if (IsVisible == true)
                {
                    this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    this.FadeTo(0, 500, Easing.SpringOut);
                }
            }
            // A binding updates the value through SetValue without passing the CLR setter, so this
            // branch keeps MeterString current in that case.
            if (e.PropertyName == BeatsPerBarProperty.PropertyName)
            {
                OnPropertyChanged("MeterString");
            }
            if (e.PropertyName == BarBaseProperty.PropertyName)
            {
                OnPropertyChanged("MeterString");
            }
            if (e.PropertyName == TempoProperty.PropertyName)
            {
                OnPropertyChanged("TempoString");
            }
            if (e.PropertyName == LoopsProperty.PropertyName)
            {
                OnPropertyChanged("LoopsString");
            }
        }
    }
}
