/*
 * Declares a cross-platform slider view whose range, current value and tap command are bindable
 * properties, so bindings can set them and a platform renderer can read them. Every property
 * defaults to one-way binding. With nothing set, the range is 0 to 1 and the value is 0.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class Slider : View
    {
        public static BindableProperty MinimumProperty = BindableProperty.Create(propertyName: "Minimum", returnType: typeof(double), declaringType: typeof(Slider), defaultValue: (double)0, defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty MaximumProperty = BindableProperty.Create(propertyName: "Maximum", returnType: typeof(double), declaringType: typeof(Slider), defaultValue: (double)1, defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty ValueProperty = BindableProperty.Create(propertyName: "Value", returnType: typeof(double), declaringType: typeof(Slider), defaultValue: (double)0, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// No default value is given, so the command is null until it is bound or set.
        /// </summary>
        public static BindableProperty TappedCommandProperty = BindableProperty.Create(propertyName: "TappedCommand", returnType: typeof(ICommand), declaringType: typeof(Slider), defaultBindingMode: BindingMode.OneWay);

        public double Minimum
        {
            get => Convert.ToDouble(GetValue(MinimumProperty));
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => Convert.ToDouble(GetValue(MaximumProperty));
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// Nothing here keeps Value between Minimum and Maximum, or Minimum below Maximum, so any
        /// double is stored as given.
        /// </summary>
        public double Value
        {
            get => Convert.ToDouble(GetValue(ValueProperty));
            set => SetValue(ValueProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }
    }
}
