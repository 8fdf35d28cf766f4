/*
 * Turns granted achievements into points and prices rewards in points. Earned points are added
 * through the points manager.
 */
using System;

namespace Welrazo.PracticeCharts.Engine
{
    public class AchievementRewarder : IAchievementRewarder
    {
        private readonly IWelrazoPointsManager _welrazoPointsManager;

        public AchievementRewarder(IWelrazoPointsManager welrazoPointsManager)
        {
            _welrazoPointsManager = welrazoPointsManager;
        }

        /// <summary>
        /// Adds the key's per-claim reward multiplied by claimingCount; for example, RMAR claimed
        /// twice adds 150 × 2 = 300. A count below 1 throws before any points are added.
        /// </summary>
        public void GrantWelrazoPointsReward(string grantedAchievementKey, int claimingCount = 1)
        {
            if (claimingCount < 1)
            {
                throw new ArgumentException(string.Format("Incorrect Achievement reward PendingClaimCount: {0}", claimingCount));
            }

            _welrazoPointsManager.AddWelrazoPoints(GetAchievementWelrazoPointsReward(grantedAchievementKey) * claimingCount);
        }

        public int GetAchievementWelrazoPointsReward(string achievementKey)
        {
            // An unknown key earns 1 point instead of throwing.
            return achievementKey switch
            {
                "PREP" => 1,
                "WRMP" => 2,
                "TRNG" => 5,
                "GDTR" => 12,
                "PROD" => 30,
                "MDNS" => 50,
                "RWRM" => 15,
                "RSYS" => 35,
                "RMAR" => 150,
                _ => 1
            };
        }

        /// <summary>
        /// Returns the price in points for a reward key. Unlike the reward lookup, an unknown key
        /// throws ArgumentException.
        /// </summary>
        public int GetAchievementRewardWelrazoPointsPrice(string rewardKey)
        {
            return rewardKey switch
            {
                "AD010" => 350,
                "AD030" => 900,
                "AD100" => 2500,
                _ => throw new ArgumentException($"Incorrect reward key in {nameof(GetAchievementRewardWelrazoPointsPrice)}: {rewardKey}"),
            };
        }
    }
}
