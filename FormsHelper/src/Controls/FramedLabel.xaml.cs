/*
 * Shows text inside a frame defined in XAML, with bindable properties for background colour, text,
 * font size, text colour, corner radius and whether showing or hiding fades. The constructor loads
 * the XAML and then makes the control itself the binding context of FrameRoot, so bindings on the
 * frame and its children resolve against these properties. When IsVisible changes and fading is
 * enabled, the override of OnPropertyChanged starts a 500 ms opacity animation.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FormsHelper.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FramedLabel : ContentView
    {
        /// <summary>
        /// Registered under the inherited name "BackgroundColor", so this field and property hide
        /// VisualElement's; code typed as FramedLabel reaches this one, which defaults to
        /// transparent.
        /// </summary>
        public static BindableProperty BackgroundColorProperty =
            BindableProperty.Create("BackgroundColor", typeof(Color), typeof(FramedLabel), Color.Transparent, BindingMode.TwoWay);

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }


        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(FramedLabel), null, BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// The default is the platform's medium named size for a Label, computed once when the
        /// class is initialised.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create("FontSize", typeof(double), typeof(FramedLabel), Device.GetNamedSize(NamedSize.Medium, typeof(Label)), BindingMode.TwoWay);

        public double FontSize
        {
            get { return System.Convert.ToDouble(GetValue(FontSizeProperty)); }
            set { SetValue(FontSizeProperty, value); }
        }


        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(FramedLabel), Color.Default, BindingMode.TwoWay);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }


        /// <summary>
        /// A null default for a float property reads back as 0 here, because Convert.ToSingle maps
        /// null to zero.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(float), typeof(FramedLabel), null, BindingMode.TwoWay);

        public float CornerRadius
        {
            get { return System.Convert.ToSingle(GetValue(CornerRadiusProperty)); }
            set { SetValue(CornerRadiusProperty, value); }
        }


        /// <summary>
        /// Fading is on by default; the flag is read at the moment IsVisible changes, not when the
        /// animation runs.
        /// </summary>
        public static readonly BindableProperty IsVisibilityAnimationEnabledProperty =
            BindableProperty.Create("IsVisibilityAnimationEnabled", typeof(bool), typeof(FramedLabel), true, BindingMode.TwoWay);

        public bool IsVisibilityAnimationEnabled
        {
            get { return System.Convert.ToBoolean(GetValue(IsVisibilityAnimationEnabledProperty)); }
            set { SetValue(IsVisibilityAnimationEnabledProperty, value); }
        }


        public FramedLabel()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which is the call that loads the XAML holding
            // FrameRoot.
            FrameRoot.BindingContext = this;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The base call runs first so other listeners see the change before any animation
            // starts.
            if (IsVisibilityAnimationEnabled && propertyName == "IsVisible")
            {
                // FadeTo is not awaited, so the property change returns at once while the 500 ms
                // animation runs.
                if (this.IsVisible)
                    this.FadeTo(1, 500, Easing.SpringIn);
                else
                    this.FadeTo(0, 500, Easing.SpringOut);
            }
        }
    }
}
