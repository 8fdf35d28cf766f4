/*
 * Ownership states of a loop, with fixed integer values from NotOwned as 0 to Demo as 5.
 */
namespace Welrazo.PracticeLoops.Models
{
    public enum LoopOwnershipStatus
    {
        NotOwned = 0,
        Unknown = 1,
        TransactionPending = 2,
        Owned = 3,
        Subscription = 4,
        Demo = 5,
    }
}
