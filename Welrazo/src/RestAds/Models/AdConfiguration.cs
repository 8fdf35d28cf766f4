using System;

namespace Welrazo.RestAds.Models
{
    /// <summary>
    /// One ad as kept in the RestAdConfigurations table. Titles and texts are each joined into one
    /// column with Constants.PercentsSeparator; the icon lives in a file of the
    /// RestAdIconsDirectoryName folder.
    /// </summary>
    public class AdConfiguration
    {
        public Guid Id { get; set; }

        public Guid AdVendorId { get; set; }

        public Guid AdCategoryId { get; set; }

        public int Version { get; set; }

        public string TitlesPercentsSeparated { get; set; }

        public string TextsPercentsSeparated { get; set; }

        public decimal DisplayWeight { get; set; }

        public string BackgroundColorHex { get; set; }

        public string TitleFontColorHex { get; set; }

        public string TextFontColorHex { get; set; }

        /// <summary>
        /// A web address, or Constants.OpenOfflineModeSettingsPageUrl for the app's own ad.
        /// </summary>
        public string ClickUrl { get; set; }

        /// <summary>
        /// Null when the ad has no icon.
        /// </summary>
        public string IconFilename { get; set; }

        public int IconWidth { get; set; }

        public int IconHeight { get; set; }
    }
}
