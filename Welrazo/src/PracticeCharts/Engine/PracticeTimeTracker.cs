using System;
using System.Threading;
using System.Threading.Tasks;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.PracticeCharts.Repositories;

namespace Welrazo.PracticeCharts.Engine
{
    /// <summary>
    /// Adds the time spent playing to the pending practice charts, under the current hour period:
    /// metronome time in its tempo bucket, audio track time apart. The time is stored every
    /// PracticeTimeTrackerStoreIntervalSeconds and whenever the tracked tempo or kind changes or
    /// tracking stops; each store is followed by an achievements evaluation.
    /// </summary>
    public class PracticeTimeTracker : IPracticeTimeTracker
    {
        private readonly object _locker = new object();
        private readonly IPendingSynchronizationPracticeChartsRepository _pendingSynchronizationPracticeChartsRepository;
        private readonly IAchievementsEvaluator _achievementsEvaluator;

        private Timer _storeTimer;
        /// <summary>
        /// Stores run one after another, so two evaluations never read the same achievement state.
        /// </summary>
        private Task _recentStoreTask = Task.CompletedTask;
        private bool _isTracking;
        private bool _isTrackingAudioTrack;
        private int _tempo;
        /// <summary>
        /// Start of the tracked time not stored yet. Only whole seconds are stored; the remainder
        /// stays for the next store.
        /// </summary>
        private DateTime _unstoredTimeStartUtc;

        public PracticeTimeTracker()
        {
            _pendingSynchronizationPracticeChartsRepository = DependencyResolver.LocalGetPendingSynchronizationPracticeChartsRepository();
            _achievementsEvaluator = DependencyResolver.LocalGetAchievementsEvaluator();
        }

        public void StartTrackingMetronome(int tempo)
        {
            lock (_locker)
            {
                StoreTrackedTime();
                _isTrackingAudioTrack = false;
                _tempo = tempo;
                StartTracking();
            }
        }

        public void StartTrackingAudioTrack()
        {
            lock (_locker)
            {
                StoreTrackedTime();
                _isTrackingAudioTrack = true;
                StartTracking();
            }
        }

        public void StopTracking()
        {
            lock (_locker)
            {
                StoreTrackedTime();
                _isTracking = false;
                _storeTimer?.Dispose();
                _storeTimer = null;
            }
        }

        public void NotifyTempoChange(int tempo)
        {
            lock (_locker)
            {
                StoreTrackedTime();
                _tempo = tempo;
            }
        }

        private void StartTracking()
        {
            _isTracking = true;
            _unstoredTimeStartUtc = DateTime.UtcNow;

            if (_storeTimer == null)
            {
                var storeInterval = TimeSpan.FromSeconds(CrossPlatformConstants.PracticeTimeTrackerStoreIntervalSeconds);
                _storeTimer = new Timer(_ =>
                {
                    lock (_locker)
                    {
                        StoreTrackedTime();
                    }
                }, null, storeInterval, storeInterval);
            }
        }

        /// <summary>
        /// Must be called under the lock. The database write runs in the background.
        /// </summary>
        private void StoreTrackedTime()
        {
            if (!_isTracking)
            {
                return;
            }

            DateTime nowUtc = DateTime.UtcNow;
            int seconds = (int)(nowUtc - _unstoredTimeStartUtc).TotalSeconds;
            if (seconds <= 0)
            {
                return;
            }

            _unstoredTimeStartUtc = _unstoredTimeStartUtc.AddSeconds(seconds);

            string entryKey = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Hour);
            bool isAudioTrack = _isTrackingAudioTrack;
            int tempo = _tempo;

            _recentStoreTask = _recentStoreTask.ContinueWith(_ => StoreSecondsAsync(entryKey, isAudioTrack, tempo, seconds), TaskScheduler.Default).Unwrap();
        }

        private async Task StoreSecondsAsync(string entryKey, bool isAudioTrack, int tempo, int seconds)
        {
            try
            {
                if (isAudioTrack)
                {
                    await _pendingSynchronizationPracticeChartsRepository.AddOrUpdateAudioTrackTime(entryKey, seconds).ConfigureAwait(false);
                }
                else
                {
                    await _pendingSynchronizationPracticeChartsRepository.AddOrUpdateMetronomeTime(entryKey, tempo, seconds).ConfigureAwait(false);
                }

                await _achievementsEvaluator.EvaluateAchievements().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await ex.LogException(ExceptionTags.PracticeTimeTracker).ConfigureAwait(false);
            }
        }
    }
}
