/*
 * Enumerates a product's billing period: None, Month, Year or Consumble.
 */
namespace Shared.Billing.Abstractions
{
    public enum BillingPeriod
    {
        None,
        Month,
        Year,
        Consumble
    }
}
