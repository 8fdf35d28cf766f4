/*
 * Describes a metronome's row of diodes as a Xamarin.Forms view that stores its settings and draws
 * nothing itself: beats per bar, bar base, a beat pattern string, a placement flag, three diode
 * colours, a parent background colour and corner radii. Each setting is a bindable property with a
 * wrapper property, so XAML bindings and code reach the same stored value. Dispose frees nothing;
 * it raises OnDisposeCalled so subscribers can release their own resources.
 */
using System;
using Xamarin.Forms;

namespace Welrazo.Views
{
    public class MetronomeDiodesView : View, IDisposable
    {
        /// <summary>
        /// Defaults to 8, and BarBase also defaults to 8, so an unset view describes an 8/8 bar.
        /// </summary>
        public static readonly BindableProperty BeatsPerBarProperty =
          BindableProperty.Create("BeatsPerBar", typeof(int), typeof(MetronomeDiodesView), 8);

        public static readonly BindableProperty BarBaseProperty =
          BindableProperty.Create("BarBase", typeof(int), typeof(MetronomeDiodesView), 8);

        /// <summary>
        /// Defaults to an empty string rather than null, so readers of BeatPattern get a string
        /// unless null is assigned explicitly.
        /// </summary>
        public static readonly BindableProperty BeatPatternProperty =
          BindableProperty.Create("BeatPattern", typeof(string), typeof(MetronomeDiodesView), string.Empty);

        /// <summary>
        /// Defaults to false; the flag is only stored and raised through change notification, and
        /// nothing here acts on it.
        /// </summary>
        public static readonly BindableProperty IsOnTopProperty =
          BindableProperty.Create("IsOnTop", typeof(bool), typeof(MetronomeDiodesView), false);

        /// <summary>
        /// Stored alongside the diode colours so the background behind the diodes can match the
        /// containing layout; defaults to black.
        /// </summary>
        public static readonly BindableProperty ParentBackgroundColorProperty =
            BindableProperty.Create("ParentBackgroundColor", typeof(Color), typeof(MetronomeDiodesView), Color.Black);

        /// <summary>
        /// The three diode colours default to red, green and yellow, and each is an independent
        /// bindable property.
        /// </summary>
        public static readonly BindableProperty CowbellDiodeColorProperty =
            BindableProperty.Create("CowbellDiodeColor", typeof(Color), typeof(MetronomeDiodesView), Color.Red);

        public static readonly BindableProperty AccentDiodeColorProperty =
            BindableProperty.Create("AccentDiodeColor", typeof(Color), typeof(MetronomeDiodesView), Color.Green);

        public static readonly BindableProperty HelperDiodeColorProperty =
            BindableProperty.Create("HelperDiodeColor", typeof(Color), typeof(MetronomeDiodesView), Color.Yellow);

        /// <summary>
        /// The top and bottom background radii are separate integers defaulting to 0, giving square
        /// corners until set.
        /// </summary>
        public static readonly BindableProperty BackgroundCornerRadiusTopProperty =
            BindableProperty.Create("BackgroundCornerRadiusTop", typeof(int), typeof(MetronomeDiodesView), 0);

        public static readonly BindableProperty BackgroundCornerRadiusBottomProperty =
            BindableProperty.Create("BackgroundCornerRadiusBottom", typeof(int), typeof(MetronomeDiodesView), 0);

        /// <summary>
        /// Declared as float with a 7f default, unlike the integer background radii.
        /// </summary>
        public static readonly BindableProperty DiodeCornerRadiusProperty =
            BindableProperty.Create("DiodeCornerRadius", typeof(float), typeof(MetronomeDiodesView), 7f);

        public int BeatsPerBar
        {
            // Convert.ToInt32 accepts any boxed numeric value, where a direct (int) cast would
            // throw for a boxed long or double; a double is rounded, so 7.6 becomes 8.
            get { return Convert.ToInt32(GetValue(BeatsPerBarProperty)); }
            // Every setter follows the same pattern: SetValue raises PropertyChanged only when the
            // value differs, and the explicit OnPropertyChanged call fires it again. Assigning the
            // same value still notifies listeners, and a real change notifies them twice.
            set
            {
                SetValue(BeatsPerBarProperty, value);
                OnPropertyChanged("BeatsPerBar");
            }
        }

        public int BarBase
        {
            get { return Convert.ToInt32(GetValue(BarBaseProperty)); }
            set
            {
                SetValue(BarBaseProperty, value);
                OnPropertyChanged("BarBase");
            }
        }

        public string BeatPattern
        {
            get { return (string)GetValue(BeatPatternProperty); }
            set
            {
                SetValue(BeatPatternProperty, value);
                OnPropertyChanged("BeatPattern");
            }
        }

        public bool IsOnTop
        {
            get { return (bool)GetValue(IsOnTopProperty); }
            set
            {
                SetValue(IsOnTopProperty, value);
                OnPropertyChanged("IsOnTop");
            }
        }

        public Color ParentBackgroundColor
        {
            get { return (Color)GetValue(ParentBackgroundColorProperty); }
            set
            {
                SetValue(ParentBackgroundColorProperty, value);
                OnPropertyChanged("ParentBackgroundColor");
            }
        }

        public Color CowbellDiodeColor
        {
            get { return (Color)GetValue(CowbellDiodeColorProperty); }
            set
            {
                SetValue(CowbellDiodeColorProperty, value);
                OnPropertyChanged("CowbellDiodeColor");
            }
        }

        public Color AccentDiodeColor
        {
            get { return (Color)GetValue(AccentDiodeColorProperty); }
            set
            {
                SetValue(AccentDiodeColorProperty, value);
                OnPropertyChanged("AccentDiodeColor");
            }
        }

        public Color HelperDiodeColor
        {
            get { return (Color)GetValue(HelperDiodeColorProperty); }
            set
            {
                SetValue(HelperDiodeColorProperty, value);
                OnPropertyChanged("HelperDiodeColor");
            }
        }

        public int BackgroundCornerRadiusTop
        {
            get { return Convert.ToInt32(GetValue(BackgroundCornerRadiusTopProperty)); }
            set
            {
                SetValue(BackgroundCornerRadiusTopProperty, value);
                OnPropertyChanged("BackgroundCornerRadiusTop");
            }
        }

        public int BackgroundCornerRadiusBottom
        {
            get { return Convert.ToInt32(GetValue(BackgroundCornerRadiusBottomProperty)); }
            set
            {
                SetValue(BackgroundCornerRadiusBottomProperty, value);
                OnPropertyChanged("BackgroundCornerRadiusBottom");
            }
        }

        public float DiodeCornerRadius
        {
            get { return Convert.ToSingle(GetValue(DiodeCornerRadiusProperty)); }
            set
            {
                SetValue(DiodeCornerRadiusProperty, value);
                OnPropertyChanged("DiodeCornerRadius");
            }
        }

        /// <summary>
        /// Raised with this view as sender and null event arguments.
        /// </summary>
        public event EventHandler OnDisposeCalled;

        public void Dispose()
        {
            // The null-conditional call means that with no subscribers Dispose does nothing, and
            // each repeated call raises the event again.
            this.OnDisposeCalled?.Invoke(this, null);
        }
    }
}
