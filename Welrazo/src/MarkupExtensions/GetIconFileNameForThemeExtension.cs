/*
 * XAML markup extension that passes its FileName to StaticHelpers.GetIconFileNameForTheme and
 * returns the result as the property value.
 */
namespace Welrazo.MarkupExtensions
{
    using System;
    using Welrazo.Helpers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [ContentProperty("FileName")]
    public class GetIconFileNameForThemeExtension : IMarkupExtension
    {
        public string FileName
        {
            get;
            set;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return StaticHelpers.GetIconFileNameForTheme(FileName);
        }
    }
}
