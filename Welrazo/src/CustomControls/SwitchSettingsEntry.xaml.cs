/*
 * Defines a reusable settings row with three two-way bindable properties (two strings and a bool)
 * and its own toggle event. The constructor binds the XAML root to the control itself, and
 * Switch_Toggled re-raises toggle events to subscribers of SwitchToggled.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchSettingsEntry : ContentView
    {
        public event EventHandler<ToggledEventArgs> SwitchToggled;

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Despite its name, this holds a bool value, defaulting to false.
        /// </summary>
        public bool SettingsKey
        {
            get { return (bool)GetValue(SettingsKeyProperty); }
            set { SetValue(SettingsKeyProperty, value); }
        }

        /// <summary>
        /// Unset Name and Description return the literal strings "Name" and "Description" as
        /// defaults.
        /// </summary>
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create("Name", typeof(string), typeof(SwitchSettingsEntry), "Name",
                BindingMode.TwoWay);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create("Description", typeof(string), typeof(SwitchSettingsEntry), "Description",
                BindingMode.TwoWay);

        public static readonly BindableProperty SettingsKeyProperty =
            BindableProperty.Create("SettingsKey", typeof(bool), typeof(SwitchSettingsEntry), false,
                BindingMode.TwoWay);

        public SwitchSettingsEntry()
        {
            // Required
            InitializeComponent();

            // Binding Root instead of the control leaves the control's own BindingContext
            // inherited from its parent, so outside bindings still resolve.
            Root.BindingContext = this;
        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // The control, not the inner sender, is passed as sender; with no subscribers this
            // does nothing.
            SwitchToggled?.Invoke(this, e);
        }
    }
}
