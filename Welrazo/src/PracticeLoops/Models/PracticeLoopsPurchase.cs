/*
 * Local purchase record for one loop: its ownership status, plus a pending store purchase token
 * and pending ad-free bonus seconds. PracticeLoopsPurchasesRepository stores and reads this
 * record.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class PracticeLoopsPurchase
    {
        #region Properties

        public Guid LoopId { get; set; }

        public LoopOwnershipStatus LoopOwnershipStatus { get; set; }

        public string PendingStorePurchaseToken { get; set; }

        public int PendingAdFreeTimeBonusSeconds { get; set; }

        #endregion
    }
}
