/*
 * Pairs a label with a switch in one reusable view, exposing bindable properties for the label
 * text, font size and colour plus a bool named SettingsKey, and re-raising the inner toggle as its
 * own event. The constructor makes the XAML root's binding context the control itself, so inner
 * elements can bind to these properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FormsHelper.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabeledSwitch : ContentView
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(LabeledSwitch), "Name");
        public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(LabeledSwitch), 12.0);
        public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(LabeledSwitch), Color.White);
        /// <summary>
        /// Defaults to false, so the bool starts off until a value is set or bound.
        /// </summary>
        public static readonly BindableProperty SettingsKeyProperty = BindableProperty.Create(nameof(SettingsKey), typeof(bool), typeof(LabeledSwitch), false);

        public event EventHandler<ToggledEventArgs> SwitchToggled;

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public double LabelFontSize
        {
            get { return Convert.ToDouble(GetValue(LabelFontSizeProperty)); }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        public Color LabelTextColor
        {
            get { return (Color)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }

        public bool SettingsKey
        {
            get {  return (bool)GetValue(SettingsKeyProperty); }
            set { SetValue(SettingsKeyProperty, value); }
        }

        public LabeledSwitch() : base()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which is what assigns Root; before it Root would be
            // null.
            Root.BindingContext = this;
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Passes this control as sender instead of the inner switch, so handlers see the
            // LabeledSwitch; the null check skips raising when nothing is subscribed.
            SwitchToggled?.Invoke(this, e);
        }
    }
}
