/*
 * Reads and writes cloud-synchronized practice chart rows in the SQLite table
 * WelrazoCloudSynchronizedPracticeChartsEntries. Each row is keyed by its EntryPeriodDate text and
 * carries 37 tempo-band columns plus AudioTrack. Range and period queries match rows by a leading
 * prefix of EntryPeriodDate, whose length is the bound's length plus a platform offset, while
 * single-row lookup and delete compare the whole key. The column list is repeated in the three
 * selects and the insert, so a schema change has to be made in all four. Values always travel as
 * positional parameters, and only computed integer lengths are formatted into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.Database;
using Welrazo.PracticeCharts.Models;
using Xamarin.Forms;

namespace Welrazo.PracticeCharts.Repositories
{
    public class WelrazoCloudSynchronizedPracticeChartsRepository : SQLiteRepositoryBase, IWelrazoCloudSynchronizedPracticeChartsRepository
    {
        public WelrazoCloudSynchronizedPracticeChartsRepository() : base()
        { }

        public Task<List<WelrazoCloudSynchronizedPracticeChartsEntry>> SelectWelrazoCloudPracticeChartsEntries(string lowerPeriodBound, string upperPeriodBound)
        {
            // Both bounds must be non-empty and of equal length, because one prefix length is
            // derived from each and both cut the same key. Otherwise an ArgumentException naming
            // both values is thrown before any query runs.
            if (string.IsNullOrEmpty(lowerPeriodBound) || string.IsNullOrEmpty(upperPeriodBound) || lowerPeriodBound.Length != upperPeriodBound.Length)
            {
                throw new ArgumentException("SelectWelrazoCloudPracticeChartsEntries had improper parameters: " + lowerPeriodBound + ", " + upperPeriodBound);
            }

            // The offset is 0 on iOS and 1 on every other platform. It is added to the bound
            // length to form the third argument of substr.
            var offset = Device.RuntimePlatform == Device.iOS ? 0 : 1;

            // For a 7-character bound, the substr length argument is 8 off iOS and 7 on iOS. The
            // comparison is strict on both sides, so a row whose prefix equals either bound is
            // excluded, and results come in descending text order of EntryPeriodDate.
            var sql = string.Format(@"select EntryPeriodDate, Tempo_30_39, Tempo_40_49, Tempo_50_59, Tempo_60_69, Tempo_70_79, Tempo_80_89, Tempo_90_99,
                                   Tempo_100_109, Tempo_110_119, Tempo_120_129, Tempo_130_139, Tempo_140_149, Tempo_150_159, Tempo_160_169, Tempo_170_179,
                                   Tempo_180_189, Tempo_190_199, Tempo_200_209, Tempo_210_219, Tempo_220_229, Tempo_230_239, Tempo_240_249, Tempo_250_259,
                                   Tempo_260_269, Tempo_270_279, Tempo_280_289, Tempo_290_299, Tempo_300_309, Tempo_310_319, Tempo_320_329, Tempo_330_339,
                                   Tempo_340_349, Tempo_350_359, Tempo_360_369, Tempo_370_379, Tempo_380_389, Tempo_390_400, AudioTrack
                            from WelrazoCloudSynchronizedPracticeChartsEntries
                            where substr(EntryPeriodDate, 0, {0}) > ? and substr(EntryPeriodDate, 0, {1}) < ?
                            order by EntryPeriodDate desc", lowerPeriodBound.Length + offset, upperPeriodBound.Length + offset);

            // The bounds are passed in the same order as the > and < placeholders: lower first,
            // upper second.
            return this.ExecuteSqlQueryAsync<WelrazoCloudSynchronizedPracticeChartsEntry>(sql, lowerPeriodBound, upperPeriodBound);
        }

        public Task<List<WelrazoCloudSynchronizedPracticeChartsEntry>> SelectWelrazoCloudPracticeChartsEntriesDetailsForPeriod(string period)
        {
            // A null or empty period throws ArgumentException. Any non-empty length is accepted
            // and sets the prefix length.
            if (string.IsNullOrEmpty(period))
            {
                throw new ArgumentException("SelectWelrazoCloudPracticeChartsEntriesDetailsForPeriod had improper parameters: " + period);
            }

            // The offset must stay identical to the one in
            // SelectWelrazoCloudPracticeChartsEntries so that both queries cut prefixes the
            // same way.
            var offset = Device.RuntimePlatform == Device.iOS ? 0 : 1;

            // Unlike the range query, this returns every row whose prefix equals the period
            // exactly, again in descending EntryPeriodDate order.
            var sql = string.Format(@"select EntryPeriodDate, Tempo_30_39, Tempo_40_49, Tempo_50_59, Tempo_60_69, Tempo_70_79, Tempo_80_89, Tempo_90_99,
                                   Tempo_100_109, Tempo_110_119, Tempo_120_129, Tempo_130_139, Tempo_140_149, Tempo_150_159, Tempo_160_169, Tempo_170_179,
                                   Tempo_180_189, Tempo_190_199, Tempo_200_209, Tempo_210_219, Tempo_220_229, Tempo_230_239, Tempo_240_249, Tempo_250_259,
                                   Tempo_260_269, Tempo_270_279, Tempo_280_289, Tempo_290_299, Tempo_300_309, Tempo_310_319, Tempo_320_329, Tempo_330_339,
                                   Tempo_340_349, Tempo_350_359, Tempo_360_369, Tempo_370_379, Tempo_380_389, Tempo_390_400, AudioTrack
                            from WelrazoCloudSynchronizedPracticeChartsEntries
                            where substr(EntryPeriodDate, 0, {0}) = ?
                            order by EntryPeriodDate desc", period.Length + offset);

            return this.ExecuteSqlQueryAsync<WelrazoCloudSynchronizedPracticeChartsEntry>(sql, period);
        }

        public async Task<WelrazoCloudSynchronizedPracticeChartsEntry> SelectWelrazoCloudPracticeChartsEntry(string entryKey)
        {
            var sql = @"select EntryPeriodDate, Tempo_30_39, Tempo_40_49, Tempo_50_59, Tempo_60_69, Tempo_70_79, Tempo_80_89, Tempo_90_99,
                                  Tempo_100_109, Tempo_110_119, Tempo_120_129, Tempo_130_139, Tempo_140_149, Tempo_150_159, Tempo_160_169, Tempo_170_179,
                                  Tempo_180_189, Tempo_190_199, Tempo_200_209, Tempo_210_219, Tempo_220_229, Tempo_230_239, Tempo_240_249, Tempo_250_259,
                                  Tempo_260_269, Tempo_270_279, Tempo_280_289, Tempo_290_299, Tempo_300_309, Tempo_310_319, Tempo_320_329, Tempo_330_339,
                                  Tempo_340_349, Tempo_350_359, Tempo_360_369, Tempo_370_379, Tempo_380_389, Tempo_390_400, AudioTrack
                           from WelrazoCloudSynchronizedPracticeChartsEntries
                           where EntryPeriodDate = ?";

            // The key is compared whole, with no substr cut. FirstOrDefault gives null when no row
            // matches.
            return (await this.ExecuteSqlQueryAsync<WelrazoCloudSynchronizedPracticeChartsEntry>(sql, entryKey).ConfigureAwait(false)).FirstOrDefault();
        }

        public Task AddWelrazoCloudPracticeChartsEntry(WelrazoCloudSynchronizedPracticeChartsEntry entry)
        {
            var sql = @"insert into WelrazoCloudSynchronizedPracticeChartsEntries(
                                EntryPeriodDate, Tempo_30_39, Tempo_40_49, Tempo_50_59, Tempo_60_69, Tempo_70_79, Tempo_80_89, Tempo_90_99,
                                Tempo_100_109, Tempo_110_119, Tempo_120_129, Tempo_130_139, Tempo_140_149, Tempo_150_159, Tempo_160_169, Tempo_170_179,
                                Tempo_180_189, Tempo_190_199, Tempo_200_209, Tempo_210_219, Tempo_220_229, Tempo_230_239, Tempo_240_249, Tempo_250_259,
                                Tempo_260_269, Tempo_270_279, Tempo_280_289, Tempo_290_299, Tempo_300_309, Tempo_310_319, Tempo_320_329, Tempo_330_339,
                                Tempo_340_349, Tempo_350_359, Tempo_360_369, Tempo_370_379, Tempo_380_389, Tempo_390_400, AudioTrack)
                                values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

            // Arguments are bound by position, so they must follow the column list exactly:
            // EntryPeriodDate, then the tempo bands in ascending order ending with Tempo_390_400,
            // then AudioTrack.
            return ExecuteVoidSqlQueryAsync(sql, entry.EntryPeriodDate, entry.Tempo_30_39, entry.Tempo_40_49, entry.Tempo_50_59, entry.Tempo_60_69, entry.Tempo_70_79, entry.Tempo_80_89, entry.Tempo_90_99,
                entry.Tempo_100_109, entry.Tempo_110_119, entry.Tempo_120_129, entry.Tempo_130_139, entry.Tempo_140_149, entry.Tempo_150_159, entry.Tempo_160_169, entry.Tempo_170_179,
                entry.Tempo_180_189, entry.Tempo_190_199, entry.Tempo_200_209, entry.Tempo_210_219, entry.Tempo_220_229, entry.Tempo_230_239, entry.Tempo_240_249, entry.Tempo_250_259,
                entry.Tempo_260_269, entry.Tempo_270_279, entry.Tempo_280_289, entry.Tempo_290_299, entry.Tempo_300_309, entry.Tempo_310_319, entry.Tempo_320_329, entry.Tempo_330_339,
                entry.Tempo_340_349, entry.Tempo_350_359, entry.Tempo_360_369, entry.Tempo_370_379, entry.Tempo_380_389, entry.Tempo_390_400, entry.AudioTrack);
        }
        public Task RemoveEntry(string entryKey)
        {
            // Removes only the row whose whole EntryPeriodDate equals the key; a key that matches
            // nothing removes nothing.
            var sql = @"delete from WelrazoCloudSynchronizedPracticeChartsEntries
                           where EntryPeriodDate = ?";

            return ExecuteVoidSqlQueryAsync(sql, entryKey);
        }

        public Task RemoveAllEntries()
        {
            // Clears every row of the table while keeping the table itself.
            var sql = @"delete from WelrazoCloudSynchronizedPracticeChartsEntries";

            return ExecuteVoidSqlQueryAsync(sql);
        }
    }
}
