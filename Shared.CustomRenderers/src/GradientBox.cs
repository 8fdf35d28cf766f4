/*
 * Declares a view that carries the settings for a two-color gradient: a start color, an end color
 * and an angle. Each setting is a bindable property, so it can be set from XAML or through
 * bindings. Both colors default to white, and the class has no drawing code of its own.
 */
using System;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class GradientBox : View
    {

        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(
            nameof(StartColor),
            typeof(Color),
            typeof(GradientBox),
            defaultValue: Color.White);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(
            nameof(EndColor),
            typeof(Color),
            typeof(GradientBox),
            defaultValue: Color.White);

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }


        /// <summary>
        /// The angle is an int with a default of 0. No range is enforced, so any integer is stored
        /// as given.
        /// </summary>
        public static BindableProperty AngleProperty = BindableProperty.Create(
            nameof(Angle),
            typeof(int),
            typeof(GradientBox),
            defaultValue: 0);

        public int Angle
        {
            get => Convert.ToInt32(GetValue(AngleProperty));
            set => SetValue(AngleProperty, value);
        }

    }
}
