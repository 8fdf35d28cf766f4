/*
 * Declares a dropdown view whose item list, selection and font settings are all held in
 * Xamarin.Forms bindable properties rather than in plain fields. The selected item and the
 * selected index are two independent two-way properties. When either one changes, its static
 * property-changed callback re-raises the change as a typed instance event that carries the new
 * value. The class holds no drawing or list logic of its own.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class DropdownList : View
    {
        /// <summary>
        /// Typed as the non-generic IList so any list can be bound. No change callback is
        /// registered, so replacing the list runs no code of this class.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IList),
            typeof(DropdownList),
            defaultValue:default(IList),
            propertyChanged: null);

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Two-way by default, so a selection written through the setter flows back to a bound
        /// source property.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem),
            typeof(object),
            typeof(DropdownList),
            defaultValue: default,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedItemPropertyChanged);

        /// <summary>
        /// Raised with the new value, which is null when the selection is cleared.
        /// </summary>
        public event EventHandler<object> OnSelectedItemChanged;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }


        /// <summary>
        /// Defaults to -1 for no selection. It is kept separately from SelectedItem: setting one
        /// does not change the other, and it is not checked against the length of ItemsSource.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex),
            typeof(int),
            typeof(DropdownList),
            defaultValue: -1,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedIndexPropertyChanged);

        public event EventHandler<int> OnSelectedIndexChanged;

        public int SelectedIndex
        {
            get => Convert.ToInt32(GetValue(SelectedIndexProperty));
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// The default is the platform's Medium named size for a Label, computed once when the type
        /// is initialized.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize),
            typeof(double),
            typeof(DropdownList),
            defaultValue: Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        public double FontSize
        {
            get => Convert.ToDouble(GetValue(FontSizeProperty));
            set => SetValue(FontSizeProperty, value);
        }

        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(
            nameof(FontColor),
            typeof(Color),
            typeof(DropdownList),
            defaultValue: Color.White);

        public Color FontColor
        {
            get => (Color)GetValue(FontColorProperty);
            set => SetValue(FontColorProperty, value);
        }

        /// <summary>
        /// BindableProperty calls this only when the stored value actually differs. The pattern
        /// match ignores any other bindable and forwards newValue unchanged to the instance event.
        /// </summary>
        private static void OnSelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is DropdownList dropDown)
            {
                dropDown.OnSelectedItemChanged?.Invoke(dropDown, newValue);
            }
        }

        private static void OnSelectedIndexPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is DropdownList dropdown)
            {
                // newValue arrives boxed as object, so it is converted to int for the typed event.
                dropdown.OnSelectedIndexChanged?.Invoke(dropdown, Convert.ToInt32(newValue));
            }
        }
    }
}
