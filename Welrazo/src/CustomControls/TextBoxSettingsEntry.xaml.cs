/*
 * Shows a settings row with a name and description and lets the user type a whole number, which is
 * clamped to a configurable range when editing completes. Five bindable properties hold the
 * labels, a settings key and the bounds. The constructor makes the control itself the binding
 * source for its XAML root, and the Completed handler reads, clamps and writes back the entry
 * text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.Helpers;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextBoxSettingsEntry : ContentView
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create(
            nameof(Name), typeof(string), typeof(TextBoxSettingsEntry), "Name", BindingMode.OneWay);

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            nameof(Description), typeof(string), typeof(TextBoxSettingsEntry), "Description", BindingMode.OneWay);

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public static readonly BindableProperty SettingsKeyProperty = BindableProperty.Create(
            nameof(SettingsKey), typeof(int), typeof(TextBoxSettingsEntry), default(int), BindingMode.OneWay);
        public int SettingsKey
        {
            get => Convert.ToInt32(GetValue(SettingsKeyProperty));
            set => SetValue(SettingsKeyProperty, value);
        }

        /// <summary>
        /// The upper bound defaults to 4, while the lower bound defaults to 0.
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
            nameof(MaximumValue), typeof(int), typeof(TextBoxSettingsEntry), 4, BindingMode.OneWay);
        public int MaximumValue
        {
            get => Convert.ToInt32(GetValue(MaximumValueProperty));
            set => SetValue(MaximumValueProperty, value);
        }

        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
            nameof(MinimumValue), typeof(int), typeof(TextBoxSettingsEntry), default(int), BindingMode.OneWay);
        public int MinimumValue
        {
            get => Convert.ToInt32(GetValue(MinimumValueProperty));
            set => SetValue(MinimumValueProperty, value);
        }

        public TextBoxSettingsEntry()
        {
            InitializeComponent();
            // Setting the root's context explicitly makes the inner XAML bind to these properties
            // instead of any context inherited from the hosting page.
            Root.BindingContext = this;
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            var entry = sender as Entry;
            // The helper runs on the raw text before parsing, so the conversion below sees its
            // result.
            StaticHelpers.RemoveEntryDotsAndCommas(entry);
            try
            {
                // Null text converts to 0. Non-numeric or out-of-range text throws, and the catch
                // leaves the text as it was.
                int value = Convert.ToInt32(entry.Text);
                CorrectMaximumMinimumTempoValues(ref value);
                entry.Text = value.ToString();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clamps in place, maximum first and then minimum. With Min 0 and Max 4, 7 becomes 4 and
        /// -3 becomes 0. If Min exceeds Max, the minimum wins.
        /// </summary>
        void CorrectMaximumMinimumTempoValues(ref int value)
        {
            value = value > MaximumValue ? MaximumValue : value;
            value = value < MinimumValue ? MinimumValue : value;
        }
    }
}
