/*
 * Declares a Xamarin.Forms view that holds a wheel picker's settings as bindable properties: the
 * items list, an integer range, the selected item, font size limits and text colour. The class has
 * no drawing or input handling of its own. It only stores values that bindings, styles or other
 * code can read and set. Long taps are reported through InvokeOnLongTapped, which notifies both
 * event subscribers and a bound command.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class WheelPicker : View
    {
        /// <summary>
        /// Raised by InvokeOnLongTapped with this view as the sender and null event arguments, so
        /// handlers must not read the arguments.
        /// </summary>
        public event EventHandler OnLongTapped;

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(WheelPicker));

        /// <summary>
        /// Defaults to 0, and the maximum defaults to 1. Nothing in this class checks that the
        /// minimum stays below the maximum.
        /// </summary>
        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(nameof(MinimumValue), typeof(int), typeof(WheelPicker), 0);

        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(nameof(MaximumValue), typeof(int), typeof(WheelPicker), 1);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(WheelPicker));

        /// <summary>
        /// The default is computed once, when the static fields are initialised, from the
        /// platform's medium named size for Label.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = 
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(WheelPicker), Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        /// <summary>
        /// Nullable with no default value, so it reads as null until it is set.
        /// </summary>
        public static readonly BindableProperty MaximumAllowedDynamicFontSizeProperty =
            BindableProperty.Create(nameof(MaximumAllowedDynamicFontSize), typeof(double?), typeof(WheelPicker));

        public static readonly BindableProperty IsDynamicFontSizeEnabledProperty =
            BindableProperty.Create(nameof(IsDynamicFontSizeEnabled), typeof(bool), typeof(WheelPicker), false);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(WheelPicker), Color.White);

        public static readonly BindableProperty OnLongTappedCommandProperty =
            BindableProperty.Create(nameof(OnLongTappedCommand), typeof(ICommand), typeof(WheelPicker));

        public IList ItemsSource
        {
            get { return (IList) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int MinimumValue
        {
            // Uses Convert.ToInt32 rather than a direct unboxing cast, so the stored value does
            // not have to be a boxed int.
            get { return Convert.ToInt32(GetValue(MinimumValueProperty)); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public int MaximumValue
        {
            get { return Convert.ToInt32(GetValue(MaximumValueProperty)); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public double FontSize
        {
            get { return Convert.ToDouble(GetValue(FontSizeProperty)); }
            set { SetValue(FontSizeProperty, value); }
        }

        public double? MaximumAllowedDynamicFontSize
        {
            get { return (double?)GetValue(MaximumAllowedDynamicFontSizeProperty); }
            set { SetValue(MaximumAllowedDynamicFontSizeProperty, value); }
        }

        public bool IsDynamicFontSizeEnabled
        {
            get { return (bool) GetValue(IsDynamicFontSizeEnabledProperty); }
            set { SetValue(IsDynamicFontSizeEnabledProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color) GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public ICommand OnLongTappedCommand
        {
            get { return (ICommand) GetValue(OnLongTappedCommandProperty); }
            set { SetValue(OnLongTappedCommandProperty, value); }
        }

        /// <summary>
        /// Notifies event subscribers first and then runs the bound command with a null parameter.
        /// Each step is skipped when nothing is attached.
        /// </summary>
        public void InvokeOnLongTapped()
        {
            OnLongTapped?.Invoke(this, null);
            OnLongTappedCommand?.Execute(null);
        }
    }
}
