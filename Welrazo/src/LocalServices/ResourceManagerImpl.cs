using System.Globalization;
using System.Reflection;
using System.Resources;
using Welrazo.Strings;

namespace Welrazo.LocalServices
{
    /// <summary>
    /// Reads the app's string resources (Welrazo.Strings.AppResources) by name, in the culture the
    /// app uses unless one is given.
    /// </summary>
    public class ResourceManagerImpl : IResourceManager
    {
        private const string ResourceId = "Welrazo.Strings.AppResources";

        private static readonly ResourceManager TranslationsResourceManager = new ResourceManager(ResourceId, typeof(ResourceManagerImpl).GetTypeInfo().Assembly);

        public bool HasString(string resourceName)
        {
            return !string.IsNullOrEmpty(resourceName) && GetString(resourceName) != null;
        }

        /// <summary>
        /// Returns null when no resource has that name.
        /// </summary>
        public string GetString(string resourceName)
        {
            return GetString(resourceName, AppResources.Culture);
        }

        public string GetString(string resourceName, CultureInfo culture)
        {
            return TranslationsResourceManager.GetString(resourceName, culture);
        }
    }
}
