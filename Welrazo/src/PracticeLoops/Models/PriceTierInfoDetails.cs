/*
 * Has the same fields as PriceTierInfo plus a LocalizedPrice string.
 */
namespace Welrazo.PracticeLoops.Models
{
    public sealed class PriceTierInfoDetails
    {
        #region Properties

        public byte PriceTier { get; set; }

        public string StoreProductId { get; set; }

        public int WelrazoPointsPrice { get; set; }

        public int AdFreeTimeBonusSeconds { get; set; }

        public string LocalizedPrice { get; set; }

        #endregion
    }
}
