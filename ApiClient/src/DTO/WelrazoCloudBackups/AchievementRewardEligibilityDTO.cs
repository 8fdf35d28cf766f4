/*
 * Answer to GetAchievementRewardEligibility: a reward key and whether the account qualifies.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class AchievementRewardEligibilityDTO : DTOBase
	{
		public string RewardKey { get; set; }

		public bool RewardEligibility { get; set; }
	}
}
