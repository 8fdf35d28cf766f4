/*
 * Marks whether the store has consumed a purchase; NoYetConsumed is zero.
 */
namespace Shared.Billing.Abstractions
{
    public enum ConsumptionState
    {
        NoYetConsumed,
        Consumed
    }
}
