using System;
using System.Threading.Tasks;
using Welrazo.Interfaces;
using Java.Lang;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.Timer))]

namespace Welrazo.Droid.PlatformSpecific
{
    /// <summary>
    /// Timer that uses <see cref="JavaSystem.NanoTime"/> method internally to measure the time.
    /// </summary>
    public class Timer : ITimer
    {
        private object _locker;
        private long _intervalNanoseconds;
        private long _lastTick;
        private bool _isRunning;
        private Task _timerTask;

        public event EventHandler<long> OnTimerTicked;

        public long IntervalNanoseconds
        {
            get { return _intervalNanoseconds; }
            set { _intervalNanoseconds = value; }
        }

        public Timer()
        {
            _locker = new object();
        }

        /// <summary>
        /// Starts the timer.
        /// Invokes <see cref="OnTimerTicked"/> event upon call with system's current time.
        /// Then invokes <see cref="OnTimerTicked"/> every over interval provided (see <see cref="IntervalNanoseconds"/>).
        /// </summary>
        public void Start()
        {
            // The first tick fires synchronously on the caller's thread, then the loop takes over
            // on a worker task.
            lock (_locker)
            {
                _isRunning = true;
                _lastTick = JavaSystem.NanoTime();
                OnTimerTicked?.Invoke(this, _lastTick);
                _timerTask = Task.Factory.StartNew(TimerTaskInitialization);
            }
        }

        /// <summary>
        /// Stops the timer immediately. Can be resumed later using Start() method.
        /// </summary>
        public void Stop()
        {
            // Clearing the flag ends the loop after its current pass; the running task is not
            // awaited.
            lock (_locker)
            {
                _isRunning = false;
                _timerTask = null;
            }
        }

        /// <summary>
        /// Busy-waits without sleeping, trading CPU for tick precision; it exits only once Stop
        /// clears the flag.
        /// </summary>
        private void TimerTaskInitialization()
        {
            var taskId = Task.CurrentId;

            // Waits until Start has stored this task, so a loop from an earlier Start exits.
            lock (_locker)
            {
            }

            while (_isRunning && _timerTask?.Id == taskId)
            {
                var time = JavaSystem.NanoTime();

                // Abs guards against negative differences; ticks are measured from the last tick,
                // not from the start, so lateness adds up.
                if (_intervalNanoseconds <= System.Math.Abs(time - _lastTick))
                {
                    // Reads the clock again instead of using the time value, so the delay of the
                    // check itself does not count toward the next interval.
                    _lastTick = JavaSystem.NanoTime();
                    OnTimerTicked?.Invoke(this, _lastTick);
                }
            }
        }
    }
}
