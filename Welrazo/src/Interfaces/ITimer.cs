/*
 * Fires OnTimerTicked with a long value at an interval given in nanoseconds, between Start and
 * Stop.
 */
using System;

namespace Welrazo.Interfaces
{
    public interface ITimer
    {
        event EventHandler<long> OnTimerTicked;

        long IntervalNanoseconds { get; set; }

        void Start();
        void Stop();
    }
}
