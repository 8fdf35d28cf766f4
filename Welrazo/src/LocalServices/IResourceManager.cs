/*
 * Looks up localized strings by resource name in the default culture or a given CultureInfo, and
 * HasString reports whether a name exists.
 */
using System.Globalization;

namespace Welrazo.LocalServices
{
    public interface IResourceManager
    {
        bool HasString(string resourceName);
        string GetString(string resourceName);
        string GetString(string resourceName, CultureInfo culture);
    }
}
