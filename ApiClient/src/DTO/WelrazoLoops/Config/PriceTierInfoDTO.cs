/*
 * Describes one price tier: a store product id per platform, a price in points, and an ad-free
 * time bonus in seconds.
 */
namespace ApiClient.DTO.WelrazoLoops.Config
{
	public sealed class PriceTierInfoDTO : DTOBase
	{
		public byte PriceTier { get; set; }

		public string AndroidProductId { get; set; }

		public string IosProductId { get; set; }

		public int WelrazoPointsPrice { get; set; }

		public int AdFreeTimeBonusSeconds { get; set; }
	}
}
