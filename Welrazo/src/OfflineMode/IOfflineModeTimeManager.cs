using System;

namespace Welrazo.OfflineMode
{
    /// <summary>
    /// Keeps the offline mode time left and raises OnOfflineTimeElapsed when it runs out.
    /// </summary>
    public interface IOfflineModeTimeManager
    {
        /// <summary>
        /// The buffered value may lag behind until RefreshTime is called.
        /// </summary>
        TimeSpan OfflineTimeRemainingBuffered { get; }

        event EventHandler OnOfflineTimeElapsed;

        void RefreshTime();

        /// <summary>
        /// This method should be called on app resume to resume the timer that was previously stopped on app pause.
        /// This method should never be called if the timer was not stopped earlier. On app start the timer is started automatically within
        /// object LazyInitialization method so there is no need to call this method after the offline mode time manager was initialized first time.
        /// </summary>
        void StartTimer(bool isTimerFreezed);

        /// <summary>
        /// This method should be called on app pause to stop the timer that is running.
        /// This method should never be called if the timer is not running.
        /// </summary>
        void StopTimer();
    }
}
