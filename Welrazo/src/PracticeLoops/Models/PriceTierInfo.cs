/*
 * Maps a price tier to its store product id, its price in Welrazo points and its ad-free time
 * bonus in seconds.
 */
namespace Welrazo.PracticeLoops.Models
{
    public sealed class PriceTierInfo
    {
        #region Properties

        public byte PriceTier { get; set; }

        public string StoreProductId { get; set; }

        public int WelrazoPointsPrice { get; set; }

        public int AdFreeTimeBonusSeconds { get; set; }

        #endregion
    }
}
