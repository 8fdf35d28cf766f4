/*
 * Declares a view with no drawing code of its own that exposes a list of items, the selected item
 * and a tap command as bindable properties for bindings and platform code to read. SelectedItem
 * binds two-way by default, so a value set on the view flows back to the bound source.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class DiscreteSlider : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IList),
            typeof(DiscreteSlider),
            default(IList));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem),
            typeof(object),
            typeof(DropdownList),
            default(object),
            BindingMode.TwoWay);

        public static BindableProperty TappedCommandProperty = BindableProperty.Create(
            propertyName: nameof(TappedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(DiscreteSlider),
            defaultValue: null);

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        /// <summary>
        /// Typed as IList rather than IEnumerable, so consumers can read the count and index items
        /// by position.
        /// </summary>
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
    }
}
