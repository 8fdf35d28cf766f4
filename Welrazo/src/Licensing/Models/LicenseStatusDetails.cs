/*
 * Record of the chosen purchase that LicenseManager serializes, encrypts and stores, then reads
 * back to decide the current tier.
 */
using Welrazo.Licensing.Features;

namespace Welrazo.Licensing.Models
{
    public class LicenseStatusDetails
    {
        public LicenseKind LicenseKind { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public System.DateTime TransactionDateUTC { get; set; }
        public System.DateTime StatusUpdateDateUTC { get; set; }
    }
}
