/*
 * Row view that exposes a name, description, tag text, two price strings and a discount flag as
 * bindable properties. A parent binds its data to these properties, and the constructor points the
 * inner grid's bindings at the view itself, so the XAML reads values from these properties.
 */
using FormsHelper.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PracticeLoops
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoopsBrowserRow : ContentView
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(LoopsBrowserRow));
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(LoopsBrowserRow));
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly BindableProperty TagNamesProperty = BindableProperty.Create(nameof(TagNames), typeof(string), typeof(LoopsBrowserRow));
        public string TagNames
        {
            get { return (string)GetValue(TagNamesProperty); }
            set { SetValue(TagNamesProperty, value); }
        }

        /// <summary>
        /// Defaults to the string "0" rather than null, so a row whose price is never set still has
        /// price text; the actual price below uses the same default.
        /// </summary>
        public static readonly BindableProperty OriginalLocalizedPriceProperty = BindableProperty.Create(nameof(OriginalLocalizedPrice), typeof(string), typeof(LoopsBrowserRow), "0");
        public string OriginalLocalizedPrice
        {
            get { return (string)GetValue(OriginalLocalizedPriceProperty); }
            set { SetValue(OriginalLocalizedPriceProperty, value); }
        }

        public static readonly BindableProperty ActualLocalizedPriceProperty = BindableProperty.Create(nameof(ActualLocalizedPrice), typeof(string), typeof(LoopsBrowserRow), "0");
        public string ActualLocalizedPrice
        {
            get { return (string)GetValue(ActualLocalizedPriceProperty); }
            set { SetValue(ActualLocalizedPriceProperty, value); }
        }

        /// <summary>
        /// Unset, this is false.
        /// </summary>
        public static readonly BindableProperty IsPriceDiscountedProperty = BindableProperty.Create(nameof(IsPriceDiscounted), typeof(bool), typeof(LoopsBrowserRow));
        public bool IsPriceDiscounted
        {
            get { return (bool)GetValue(IsPriceDiscountedProperty); }
            set { SetValue(IsPriceDiscountedProperty, value); }
        }

        public LoopsBrowserRow()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates GridRoot from the XAML. Setting the
            // context on the grid rather than on the view leaves the view's own BindingContext
            // inherited from its parent, so bindings placed on the row element still resolve
            // against the parent's data.
            GridRoot.BindingContext = this;
        }
    }
}
