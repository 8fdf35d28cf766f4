namespace Welrazo.PracticeCharts.Engine
{
    /// <summary>
    /// Grants and prices Welrazo points tied to achievements.
    /// </summary>
    public interface IAchievementRewarder
    {
        /// <summary>
        /// Grants the points reward claimingCount times, so claiming twice grants twice the points.
        /// </summary>
        void GrantWelrazoPointsReward(string grantedAchievementKey, int claimingCount = 1);
        int GetAchievementWelrazoPointsReward(string achievementKey);
        // A separate method because claiming the reward requires the access to Welrazo points manager
        int GetAchievementRewardWelrazoPointsPrice(string rewardKey);
    }
}
