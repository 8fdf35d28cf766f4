/*
 * Keeps the points balance in two settings values: a cloud-synchronized amount and a locally added
 * amount awaiting synchronization. The current balance is their sum.
 */
using Welrazo.Helpers;

namespace Welrazo.PracticeCharts.Engine
{
    public class WelrazoPointsManager : IWelrazoPointsManager
    {
        public int GetCurrentWelrazoPointsAmount()
        {
            return StaticValues.Settings.PendingSynchronizationWelrazoPoints + StaticValues.Settings.WelrazoCloudSynchronizedWelrazoPoints;
        }

        public int GetPendingSynchronizationWelrazoPointsAmount()
        {
            return StaticValues.Settings.PendingSynchronizationWelrazoPoints;
        }

        public void AddWelrazoPoints(int amount)
        {
            // New points only increase the pending part. UpdateCloudSynchronizedWelrazoPoints
            // replaces the synchronized amount outright; for example, pending 30 plus synced 500
            // gives a balance of 530.
            StaticValues.Settings.PendingSynchronizationWelrazoPoints += amount;
        }

        public void UpdateCloudSynchronizedWelrazoPoints(int amount)
        {
            StaticValues.Settings.WelrazoCloudSynchronizedWelrazoPoints = amount;
        }

        public void ResetPendingSynchronizationWelrazoPoints()
        {
            StaticValues.Settings.PendingSynchronizationWelrazoPoints = 0;
        }
    }
}
