using System;
using System.Linq;
using Welrazo.Database;
using Welrazo.RestAds.Models;

namespace Welrazo.RestAds.Repositories
{
    /// <summary>
    /// Keeps one row per ad configuration in RestAdConfigurations, keyed by the ad id as text.
    /// </summary>
    public class RestAdsRepository : SQLiteRepositoryBase, IRestAdsRepository
    {
        private const string Columns = @"Id, AdVendorId, AdCategoryId, Version, TitlesPercentsSeparated, TextsPercentsSeparated, DisplayWeight,
                                   BackgroundColorHex, TitleFontColorHex, TextFontColorHex, ClickUrl, IconFilename, IconWidth, IconHeight";

        /// <summary>
        /// Returns null when the ad is not stored.
        /// </summary>
        public AdConfiguration SelectAdConfiguration(Guid adConfigurationId)
        {
            var sql = @"select " + Columns + @"
                           from RestAdConfigurations
                           where Id = ?";

            return ExecuteSqlQuery<AdConfiguration>(sql, adConfigurationId.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// A row with the same id is replaced as a whole.
        /// </summary>
        public void InsertOrUpdateAdConfiguration(AdConfiguration adConfiguration)
        {
            var sql = @"insert or replace into RestAdConfigurations(" + Columns + @")
                           values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

            ExecuteVoidSqlQuery(sql, adConfiguration.Id.ToString(), adConfiguration.AdVendorId.ToString(), adConfiguration.AdCategoryId.ToString(),
                adConfiguration.Version, adConfiguration.TitlesPercentsSeparated, adConfiguration.TextsPercentsSeparated, adConfiguration.DisplayWeight,
                adConfiguration.BackgroundColorHex, adConfiguration.TitleFontColorHex, adConfiguration.TextFontColorHex, adConfiguration.ClickUrl,
                adConfiguration.IconFilename, adConfiguration.IconWidth, adConfiguration.IconHeight);
        }
    }
}
