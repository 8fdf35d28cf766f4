/*
 * Persists achievement progress rows in the SQLite table AchievementEntries through the query
 * helpers inherited from SQLiteRepositoryBase. Each row is addressed by its Key, and callers can
 * read all rows or one, insert a new row, overwrite an existing one, or empty the table. Every
 * statement passes its values as positional ? parameters, so the order of arguments after the SQL
 * must follow the order of the placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.Database;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Repositories
{
    public class AchievementsRepository : SQLiteRepositoryBase, IAchievementsRepository
    {
        public AchievementsRepository() : base()
        { }

        public Task<List<AchievementEntry>> SelectAchievementEntries()
        {
            var sql = @"select Key, LastUpdatePeriodDate, LastAchievedPeriodDate, AchievingProgressValue, CurrentLevel, PendingClaimCount, Version
                           from AchievementEntries";

            return this.ExecuteSqlQueryAsync<AchievementEntry>(sql);
        }

        public async Task<AchievementEntry> SelectAchievementEntry(string achievementKey)
        {
            var sql = @"select Key, LastUpdatePeriodDate, LastAchievedPeriodDate, AchievingProgressValue, CurrentLevel, PendingClaimCount, Version
                           from AchievementEntries
                           where Key = ?";

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context. FirstOrDefault yields null when no row has this key, so
            // callers must check the result before using it.
            return (await this.ExecuteSqlQueryAsync<AchievementEntry>(sql, achievementKey).ConfigureAwait(false)).FirstOrDefault();
        }

        public Task InsertAchievementEntry(AchievementEntry achievementEntry)
        {
            var sql = @"insert into AchievementEntries(Key, LastUpdatePeriodDate, LastAchievedPeriodDate, AchievingProgressValue, CurrentLevel, PendingClaimCount, Version)
                           values(?, ?, ?, ?, ?, ?, ?)";

            // Arguments follow the column list with Key first, so a column added to the insert
            // needs its value in the same position here.
            return ExecuteVoidSqlQueryAsync(sql, achievementEntry.Key,
                                                    achievementEntry.LastUpdatePeriodDate,
                                                    achievementEntry.LastAchievedPeriodDate,
                                                    achievementEntry.AchievingProgressValue,
                                                    achievementEntry.CurrentLevel,
                                                    achievementEntry.PendingClaimCount,
                                                    achievementEntry.Version);
        }

        public Task UpdateAchievementEntry(AchievementEntry achievementEntry)
        {
            // A null entry counts as nothing to write, and the method returns an already completed
            // task instead of building a query.
            if (achievementEntry == null)
            {
                return Task.CompletedTask;
            }

            var sql = @"update AchievementEntries
                           set LastUpdatePeriodDate = ?, LastAchievedPeriodDate = ?, AchievingProgressValue = ?, CurrentLevel = ?, PendingClaimCount = ?, Version = ?
                           where Key = ?";

            // Key comes last because it binds to the where placeholder, after the six set
            // placeholders. If no row has that key, the statement matches no rows and nothing is
            // written.
            return ExecuteVoidSqlQueryAsync(sql, achievementEntry.LastUpdatePeriodDate,
                                                    achievementEntry.LastAchievedPeriodDate,
                                                    achievementEntry.AchievingProgressValue,
                                                    achievementEntry.CurrentLevel,
                                                    achievementEntry.PendingClaimCount,
                                                    achievementEntry.Version,
                                                    achievementEntry.Key);
        }

        /// <summary>
        /// Clears every achievement row in one statement; the table itself stays, so later inserts
        /// work without recreating it.
        /// </summary>
        public Task RemoveAllEntries()
        {
            var sql = @"delete from AchievementEntries";

            return ExecuteVoidSqlQueryAsync(sql);
        }
    }
}
