/*
 * Looks up localized strings for XAML and for code. The extension passes its Key to GetValue,
 * which reads the AppResources table for AppResources.Culture.
 */
namespace Welrazo.MarkupExtensions
{
    using System;
    using System.Reflection;
    using System.Resources;
    using Welrazo.Strings;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [ContentProperty("Key")]
    public class TranslateExtension : IMarkupExtension
    { 
        private const string ResourceId = "Welrazo.Strings.AppResources";

        static readonly ResourceManager TranslationsResourceManager = new ResourceManager(ResourceId, IntrospectionExtensions.GetTypeInfo(typeof(TranslateExtension)).Assembly);

        public string Key
        {
            get;
            set;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetValue(Key);
        }

        public static string GetValue(string key)
        {
            // A missing key yields the key in angle brackets, so an absent Title shows as <Title>
            // instead of blank. A null key makes ResourceManager throw.
            return TranslationsResourceManager.GetString(key, AppResources.Culture) ?? $"<{key}>";
        }
    }
}
