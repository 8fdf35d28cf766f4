/*
 * Keeps a current points amount alongside an amount pending cloud synchronization. Points are
 * added locally, the cloud-synchronized amount is updated separately, and the pending amount can
 * be reset.
 */
namespace Welrazo.PracticeCharts.Engine
{
    public interface IWelrazoPointsManager
    {
        int GetCurrentWelrazoPointsAmount();

        int GetPendingSynchronizationWelrazoPointsAmount();

        void AddWelrazoPoints(int amount);

        void UpdateCloudSynchronizedWelrazoPoints(int amount);

        void ResetPendingSynchronizationWelrazoPoints();
    }
}
