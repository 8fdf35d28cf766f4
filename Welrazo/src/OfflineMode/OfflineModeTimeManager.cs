using System;
using System.Threading;
using System.Threading.Tasks;
using Welrazo.Helpers;

namespace Welrazo.OfflineMode
{
  public class OfflineModeTimeManager : IOfflineModeTimeManager
  {
    /// <summary>
    /// Delay between ticks, in milliseconds.
    /// </summary>
    private const int OneSecond = 1000;
    /// <summary>
    /// Drift in seconds that forces a write to settings, and also the number of ticks between
    /// repeated elapsed events.
    /// </summary>
    private const int RealOfflineTimeRefrershInterval = 5;

    private SemaphoreSlim _semaphoreSlim;
    private volatile bool _isTimerWorking;
    private bool _isTimerFreezed;
    private int _offlineTimeRemainingBuffered;
    // Required to periodiacally refresh offline time not fast enough, to even imposed to an observer timer that subscribes onto this event.
    private short _offlineTimeOverRepeatCounter;

    public event EventHandler OnOfflineTimeElapsed;

    /// <summary>
    /// Counts only in memory. Settings are updated on stop, at zero, or when the drift reaches the
    /// refresh interval.
    /// </summary>
    public TimeSpan OfflineTimeRemainingBuffered { get { return TimeSpan.FromSeconds(_offlineTimeRemainingBuffered); } }

    public OfflineModeTimeManager()
    {
      _offlineTimeOverRepeatCounter = 0;
      _isTimerWorking = false;
      _isTimerFreezed = false;
      _semaphoreSlim = new SemaphoreSlim(1, 1);
    }

    public void RefreshTime()
    {
      // Discards any ticks not yet written, so call this only when the buffer is not ahead of the
      // stored value.
      _offlineTimeRemainingBuffered = StaticValues.Settings.RemainingOfflineTimeSeconds;
    }

    public void StartTimer(bool isTimerFreezed)
    {
      // The freeze flag is applied even when the timer is already running, so this call can pause
      // or resume an active countdown.
      _isTimerFreezed = isTimerFreezed;
      if (!_isTimerWorking)
      {
        // Set before the loop starts, so a second StartTimer call will not launch another loop.
        _isTimerWorking = true;
        RefreshTime();

        // Necessary to be async to release StartTimer calling thread to background, as TimerCallback would take infifity to compleate, due to thread blocking by SemaphoreSlim.
        Task.Run(() => TimerCallback());   
      }
    }

    public void StopTimer()
    {
      if (_isTimerWorking)
      {
        _isTimerWorking = false;
        // The final buffered value is written here. The loop may still run one more tick before it
        // sees the flag.
        StaticValues.Settings.RemainingOfflineTimeSeconds = _offlineTimeRemainingBuffered;
      }
    }

    // !!! Must protected by SemaphoreSlim in order not be run by multiple threads.
    private async void TimerCallback()
    {
      // The loop is async void, so an exception in it cannot be observed by the caller. The
      // semaphore keeps a restarted loop from running alongside an old one that has not yet
      // exited.
      await _semaphoreSlim.WaitAsync();

      try
      {
        while (_isTimerWorking)
        {
          // Decrease.
          if (!_isTimerFreezed)
            _offlineTimeRemainingBuffered--;

          // Reset remaining offline time to zero if it standed around 0 for long time.
          if (_offlineTimeRemainingBuffered < 1)
          {
            _offlineTimeRemainingBuffered = 0;

            // The counter starts at 0, so the first tick at zero goes negative and raises the
            // event at once. After that the event repeats every 6 ticks: the counter is reset to 5
            // and must drop below 0.
            _offlineTimeOverRepeatCounter--;
            StaticValues.Settings.RemainingOfflineTimeSeconds = _offlineTimeRemainingBuffered;
            if (_offlineTimeOverRepeatCounter < 0)
            {
              OnOfflineTimeElapsed?.Invoke(this, new EventArgs());
              _offlineTimeOverRepeatCounter = RealOfflineTimeRefrershInterval;
            }
          }


          // Periodical sync to a real offline time.
          if (Math.Abs(_offlineTimeRemainingBuffered - StaticValues.Settings.RemainingOfflineTimeSeconds) >= RealOfflineTimeRefrershInterval)
          {
            StaticValues.Settings.RemainingOfflineTimeSeconds = _offlineTimeRemainingBuffered;
          }

          // This check skips the final one-second delay when the timer was stopped mid-tick.
          if (_isTimerWorking)
          {
            await Task.Delay(OneSecond);
          }
        }
      }
      finally
      {
        _semaphoreSlim.Release();
      }
    }


  }
}
