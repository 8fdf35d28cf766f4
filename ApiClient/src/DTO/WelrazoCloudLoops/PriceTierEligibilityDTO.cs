/*
 * Answer to GetWelrazoPointsPriceTierEligibility; unlike the other DTOs here, it does not derive
 * from DTOBase.
 */
namespace ApiClient.DTO.WelrazoCloudLoops
{
	public sealed class PriceTierEligibilityDTO
	{
		public byte PriceTier { get; set; }

		public bool IsUserEligible { get; set; }
	}
}
