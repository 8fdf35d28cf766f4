/*
 * Pairs a loop id with that loop's ownership status.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopOwnershipInfo
    {
        #region Properties

        public Guid LoopId { get; set; }

        public LoopOwnershipStatus LoopOwnershipStatus { get; set; }

        #endregion
    }
}
