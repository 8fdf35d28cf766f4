/*
 * Defines a Xamarin.Forms button that adds one bindable property holding a FormattedString, so
 * rich text can be bound or styled alongside the button's ordinary properties.
 */
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class FormattedTextButton : Button
    {
        public static readonly BindableProperty FormattedTextProperty =
            BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(FormattedTextButton));

        public FormattedString FormattedText
        {
            get { return (FormattedString) GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }
    }
}
