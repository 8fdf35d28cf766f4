/*
 * Stores per-loop purchase state in a SQLite table, keeping the loop id only in encrypted form. On
 * write, the GUID's string form is encrypted by the AES manager and Base64-encoded. On read, that
 * text is Base64-decoded, decrypted and parsed back into a Guid, and the integer status is cast to
 * LoopOwnershipStatus. Lookups by loop id re-encrypt the id and compare the stored text, so they
 * match only if encryption gives the same output for the same input. Rows can also be found by
 * pending store token, listed together, or all deleted at once.
 */
using Welrazo.Cryptography;
using Welrazo.Database;
using Welrazo.PracticeLoops.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Welrazo.PracticeLoops.Repositories
{
    public sealed class PracticeLoopsPurchasesRepository : SQLiteRepositoryBase, IPracticeLoopsPurchasesRepository
    {

        /// <summary>
        /// Used both to build lookup keys and to decode rows, so every conversion of a loop id goes
        /// through it.
        /// </summary>
        private readonly IAesManager _aesManager;

        public PracticeLoopsPurchasesRepository(IAesManager aesManager)
        {
            _aesManager = aesManager;
        }

        public async Task<PracticeLoopsPurchase> SelectPracticeLoopsPurchaseAsync(Guid loopId)
        {
            string sqlSelectPracticeLoopsPurchase = @"select EncryptedLoopId, LoopOwnershipStatus, PendingStorePurchaseToken, PendingAdFreeTimeBonusSeconds
                           from PracticeLoopsPurchases
                           where EncryptedLoopId = ?";

            // The query parameter is the encrypted id rather than the raw GUID, because the table
            // holds only encrypted ids.
            string encryptedLoopId = Convert.ToBase64String(_aesManager.Encrypt(loopId.ToString()), Base64FormattingOptions.None);

            // If more than one row matches, only the first one returned is used.
            EncryptedPracticeLoopsPurchase encryptedEntity = (await ExecuteSqlQueryAsync<EncryptedPracticeLoopsPurchase>(sqlSelectPracticeLoopsPurchase, encryptedLoopId).ConfigureAwait(false)).FirstOrDefault();

            if (encryptedEntity == null)
            {
                // When no row exists for this loop, the method returns null rather than a default
                // purchase.
                return null;
            }

            return DecodeEncryptedPracticeLoopsPurchase(encryptedEntity);
        }

        /// <summary>
        /// Synchronous lookup for callers that already hold the encoded id as it is stored in the
        /// table, so no encryption is applied to the argument.
        /// </summary>
        public PracticeLoopsPurchase SelectPracticeLoopsPurchase(string encryptedLoopId)
        {
            string sqlSelectPracticeLoopsPurchase = @"select EncryptedLoopId, LoopOwnershipStatus, PendingStorePurchaseToken, PendingAdFreeTimeBonusSeconds
                           from PracticeLoopsPurchases
                           where EncryptedLoopId = ?";

            EncryptedPracticeLoopsPurchase encryptedEntity = ExecuteSqlQuery<EncryptedPracticeLoopsPurchase>(sqlSelectPracticeLoopsPurchase, encryptedLoopId).FirstOrDefault();

            if (encryptedEntity == null)
            {
                return null;
            }

            return DecodeEncryptedPracticeLoopsPurchase(encryptedEntity);
        }

        /// <summary>
        /// Looks up by the pending store token column, which the insert and update store as given,
        /// without encryption. Returns null when no row matches.
        /// </summary>
        public async Task<PracticeLoopsPurchase> SelectPracticeLoopsPurchaseByPurchaseTokenAsync(string purchaseToken)
        {
            string sqlSelectPracticeLoopsPurchase = @"select EncryptedLoopId, LoopOwnershipStatus, PendingStorePurchaseToken, PendingAdFreeTimeBonusSeconds
                           from PracticeLoopsPurchases
                           where PendingStorePurchaseToken = ?";

            EncryptedPracticeLoopsPurchase encryptedEntity = (await ExecuteSqlQueryAsync<EncryptedPracticeLoopsPurchase>(sqlSelectPracticeLoopsPurchase, purchaseToken).ConfigureAwait(false)).FirstOrDefault();

            if (encryptedEntity == null)
            {
                return null;
            }

            return DecodeEncryptedPracticeLoopsPurchase(encryptedEntity);
        }

        /// <summary>
        /// Always returns a list: an empty one when the query yields null or no rows, otherwise one
        /// decoded purchase per row.
        /// </summary>
        public async Task<List<PracticeLoopsPurchase>> SelectPracticeLoopsPurchasesAsync()
        {
            string sqlSelectPracticeLoopsPurchase = @"select EncryptedLoopId, LoopOwnershipStatus, PendingStorePurchaseToken, PendingAdFreeTimeBonusSeconds
                           from PracticeLoopsPurchases";

            List<EncryptedPracticeLoopsPurchase> encryptedEntities =
                await ExecuteSqlQueryAsync<EncryptedPracticeLoopsPurchase>(sqlSelectPracticeLoopsPurchase).ConfigureAwait(false);

            List<PracticeLoopsPurchase> entities = new List<PracticeLoopsPurchase>();

            if (encryptedEntities == null || !encryptedEntities.Any())
            {
                return entities;
            }

            foreach (EncryptedPracticeLoopsPurchase encryptedEntity in encryptedEntities)
            {
                entities.Add(DecodeEncryptedPracticeLoopsPurchase(encryptedEntity));
            }

            return entities;
        }

        /// <summary>
        /// Reads the current row first to choose between insert and update, and returns without
        /// writing when the status and the pending token are unchanged. Only those two fields are
        /// compared, so a change in PendingAdFreeTimeBonusSeconds alone is not saved.
        /// </summary>
        public async Task InsertOrUpdatePracticeLoopsPurchaseAsync(PracticeLoopsPurchase practiceLoopsPurchase)
        {
            if (practiceLoopsPurchase == null)
            {
                // A null purchase is rejected before any database access.
                throw new ArgumentException($"Null {nameof(PracticeLoopsPurchase)} passed to InsertPracticeLoopsPurchaseIfNotInserted.");
            }

            PracticeLoopsPurchase entityInDatabase = await SelectPracticeLoopsPurchaseAsync(practiceLoopsPurchase.LoopId).ConfigureAwait(false);

            if (entityInDatabase != null && entityInDatabase.LoopOwnershipStatus == practiceLoopsPurchase.LoopOwnershipStatus
                                         && entityInDatabase.PendingStorePurchaseToken == practiceLoopsPurchase.PendingStorePurchaseToken)
            {
                return;
            }

            // Encrypted once and used both for the new row's id and, on update, for the where
            // clause.
            string encryptedLoopId = Convert.ToBase64String(_aesManager.Encrypt(practiceLoopsPurchase.LoopId.ToString()), Base64FormattingOptions.None);

            if (entityInDatabase == null)
            {
                string sqlInsertPracticeLoopsPurchase = @"insert into PracticeLoopsPurchases(EncryptedLoopId, LoopOwnershipStatus, PendingStorePurchaseToken, PendingAdFreeTimeBonusSeconds)
                               values(?, ?, ?, ?)";

                // The status enum is stored as its int value, and
                // DecodeEncryptedPracticeLoopsPurchase casts it back.
                await ExecuteVoidSqlQueryAsync(sqlInsertPracticeLoopsPurchase, encryptedLoopId, (int) practiceLoopsPurchase.LoopOwnershipStatus,
                    practiceLoopsPurchase.PendingStorePurchaseToken, practiceLoopsPurchase.PendingAdFreeTimeBonusSeconds).ConfigureAwait(false);
            }
            else
            {
                // Rewrites every column of the matching row, including EncryptedLoopId with the
                // same encrypted value.
                string sqlUpdatePracticeLoopsPurchase = @"update PracticeLoopsPurchases
                               set EncryptedLoopId = ?, LoopOwnershipStatus = ?, PendingStorePurchaseToken = ?, PendingAdFreeTimeBonusSeconds = ?
                               where EncryptedLoopId = ?";

                await ExecuteVoidSqlQueryAsync(sqlUpdatePracticeLoopsPurchase, encryptedLoopId, (int) practiceLoopsPurchase.LoopOwnershipStatus,
                    practiceLoopsPurchase.PendingStorePurchaseToken, practiceLoopsPurchase.PendingAdFreeTimeBonusSeconds, encryptedLoopId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reverses the write path: Base64 text to bytes, decryption to the GUID string, then
        /// Guid.Parse. An unreadable id makes FromBase64String or Guid.Parse throw, and the
        /// exception passes out to the calling method.
        /// </summary>
        private PracticeLoopsPurchase DecodeEncryptedPracticeLoopsPurchase(EncryptedPracticeLoopsPurchase encryptedEntity)
        {
            byte[] encryptedEntityLoopIdByteArray = Convert.FromBase64String(encryptedEntity.EncryptedLoopId);

            return new PracticeLoopsPurchase
            {
                LoopId = Guid.Parse(_aesManager.Decrypt(encryptedEntityLoopIdByteArray)),
                LoopOwnershipStatus = (LoopOwnershipStatus) encryptedEntity.LoopOwnershipStatus,
                PendingStorePurchaseToken = encryptedEntity.PendingStorePurchaseToken,
                PendingAdFreeTimeBonusSeconds = encryptedEntity.PendingAdFreeTimeBonusSeconds
            };
        }

        /// <summary>
        /// Removes every purchase row in one statement, while the table itself remains.
        /// </summary>
        public Task DeletePracticeLoopsPurchasesAsync()
        {
            string sqlDeleteAllPracticeLoops = @"delete from PracticeLoopsPurchases";

            return ExecuteVoidSqlQueryAsync(sqlDeleteAllPracticeLoops);
        }

        /// <summary>
        /// Row shape read by the queries. Its property names match the selected columns, and the id
        /// stays in its stored Base64 form.
        /// </summary>
        private sealed class EncryptedPracticeLoopsPurchase
        {
            public string EncryptedLoopId { get; set; }

            public int LoopOwnershipStatus { get; set; }

            public string PendingStorePurchaseToken { get; set; }

            public int PendingAdFreeTimeBonusSeconds { get; set; }
        }
    }
}
