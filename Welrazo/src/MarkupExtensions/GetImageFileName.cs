/*
 * XAML markup extension that resolves its FileName through StaticHelpers.GetImageFileName each
 * time the XAML loader evaluates it.
 */
namespace Welrazo.MarkupExtensions
{
    using System;
    using Welrazo.Helpers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [ContentProperty("FileName")]
    public class GetImageFileName : IMarkupExtension
    {
        public string FileName
        {
            get;
            set;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return StaticHelpers.GetImageFileName(FileName);
        }
    }
}
