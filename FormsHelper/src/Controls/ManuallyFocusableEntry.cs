/*
 * An Entry that refuses focus by default: whenever CanFocus is false, its own Focused handler
 * calls Unfocus right after focus arrives.
 */
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    public class ManuallyFocusableEntry : Entry
    {
        public static BindableProperty CanFocusProperty = BindableProperty.Create(nameof(CanFocus), typeof(bool), typeof(ManuallyFocusableEntry), false, BindingMode.OneWay);

        public bool CanFocus
        {
            get => (bool)GetValue(CanFocusProperty);
            set => SetValue(CanFocusProperty, value);
        }

        public ManuallyFocusableEntry()
        {
            Focused += ManuallyFocusableEntry_Focused;
        }

        void ManuallyFocusableEntry_Focused(object sender, FocusEventArgs e)
        {
            // Read at each focus event, so changing CanFocus never moves focus by itself; it only
            // affects later attempts.
            if (!CanFocus)
            {
                Unfocus();
            }
        }
    }
}
