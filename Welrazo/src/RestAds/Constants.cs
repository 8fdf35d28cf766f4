/*
 * String constants for rest ads: a separator of two percent signs, the icons directory name, and
 * the value held by OpenOfflineModeSettingsPageUrl.
 */
namespace Welrazo.RestAds
{
    public static class Constants
    {
        public const string PercentsSeparator = "%%";
        public const string RestAdIconsDirectoryName = "RestAdIcons";
        public const string OpenOfflineModeSettingsPageUrl = "selfad";
    }
}
