namespace Shared.Billing.Abstractions
{
    public class InAppBillingProduct
    {
        #region Properties

        public string ProductId { get; set; }

        /// <summary>
        /// The price as the store formats it for the user, with its currency.
        /// </summary>
        public string FirstOfferLocalizedPrice { get; set; }

        public decimal FirstOfferPrice { get; set; }

        public string FirstOfferCurrencyCode { get; set; }

        #endregion
    }
}
