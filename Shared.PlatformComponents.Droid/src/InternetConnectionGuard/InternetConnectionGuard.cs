/*
 * Polls network state in the background and raises OnConnectionLost whenever a check finds no
 * active connected network. Enable starts a loop that wakes every second and checks once at least
 * CheckIntervalMilliseconds have passed since the last check. Disable clears IsEnabled, which ends
 * the loop on its next pass. Calling Enable while already enabled starts another loop alongside
 * the first. The event is raised on background threads.
 */
using DroidContextHolder;
using Java.Lang;
using Shared.PlatformComponents.InternetConnectionGuard.Interfaces;
using System;
using System.Threading.Tasks;
using ConnectivityManager = Android.Net.ConnectivityManager;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.InternetConnectionGuard.InternetConnectionGuard))]

namespace Shared.PlatformComponents.Droid.InternetConnectionGuard
{
    public class InternetConnectionGuard : IInternetConnectionGuard
    {
        private Task _timerTask;
        private object _locker;
        /// <summary>
        /// Reset to 0 by Enable, so the first pass of a new loop checks at once.
        /// </summary>
        private long _lastTick;

        public bool IsEnabled { get; set; }
        /// <summary>
        /// The default of 0 makes every one-second pass run a check.
        /// </summary>
        public int CheckIntervalMilliseconds { get; set; }
        public event EventHandler OnConnectionLost;

        public InternetConnectionGuard()
        {
            _locker = new object();
            IsEnabled = false;
        }

        public void Enable()
        {
            lock (_locker)
            {
                _lastTick = 0;
                IsEnabled = true;
                _timerTask = Task.Factory.StartNew(() =>
                {
                    TimerTask();
                });
            }
        }

        public void Disable()
        {
            lock (_locker)
            {
                IsEnabled = false;
                _timerTask = null;
            }
        }

        private async void TimerTask()
        {
            // With an interval of 5000 ms and the one-second delay, a check runs about every fifth
            // pass. Math.Abs in the test also makes a clock moved backwards trigger a check
            // instead of stalling.
            while (IsEnabled)
            {
                //Verifying connection on separate thread (asynchronously)
                if (CheckIntervalMilliseconds <= System.Math.Abs(JavaSystem.CurrentTimeMillis() - _lastTick))
                {
                    try
                    {
                        // The time is taken before the check, so the interval is measured from the
                        // start of each check.
                        _lastTick = JavaSystem.CurrentTimeMillis();
                        if (!HasInternetConnection())
                        {
                            OnConnectionLost?.Invoke(this, new EventArgs());
                        }
                    }
                    catch (System.Exception) { }
                }
                // ConfigureAwait(false) resumes on pool threads, so later passes and the event do
                // not run on the caller's context.
                await Task.Delay(1000).ConfigureAwait(false);
            }
        }

        private bool HasInternetConnection()
        {
            var connMgr = (ConnectivityManager)ContextHolder.FormsContext.GetSystemService(Android.Content.Context.ConnectivityService);
            var networkInfo = connMgr.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when no network is active, which counts as lost.
            return networkInfo != null && networkInfo.IsConnected;
        }
    }
}
