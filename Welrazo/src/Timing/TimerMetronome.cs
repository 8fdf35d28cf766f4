/*
 * Drives a metronome from a resolved timer: each timer tick reads one digit of a beat pattern
 * string, plays the matching sound and broadcasts the beat index through MessagingCenter so a
 * diode display can light it. Tempo, meter numerator and meter denominator setters recompute the
 * timer interval at once, so changes take effect while running. StartStopMetronome toggles between
 * resetting the bar and starting the timer, and stopping it. OnBarLooped is raised at the start of
 * each bar after the first one since starting.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using System;
using Xamarin.Forms;

namespace Welrazo.Timing
{
    public class TimerMetronome : IMetronome,IDisposable, IMetronomeDiodeLighter
    {
        private string _beatPattern;
        private int _tempo;
        private int _meterNumerator;
        private int _meterDenominator;
        private ISoundPlayer _soundPlayer;
        private ITimer _timer;
        private bool _isWorking;
        private int _currentMetronomeTick;
        private int _currentSound;
        private bool _isBarLoopedEventAllowed;
        private long _metronomeTickDelay;

        public event EventHandler OnBarLooped;

        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }
        }

        public int Tempo
        {
            get
            {
                return _tempo;
            }

            set
            {
                _tempo = value;
                CalculateMetronomeParameters();
            }
        }

        public int MeterDenominator
        {
            get
            {
                return _meterDenominator;
            }

            set
            {
                _meterDenominator = value;
                CalculateMetronomeParameters();
            }
        }

        public int MeterNumerator
        {
            get
            {
                return _meterNumerator;
            }

            set
            {
                _meterNumerator = value;
                CalculateMetronomeParameters();
            }
        }

        public string BeatPattern
        {
            get
            {
                return _beatPattern;
            }

            set
            {
                _beatPattern = value;
            }
        }

        public TimerMetronome()
        {
            // Fields are set directly instead of through the properties, because the setters
            // recalculate the interval through _timer, which is still null here and would throw.
            _meterNumerator = 8;
            _tempo = 120;
            _meterDenominator = 8;
            _isWorking = false;

            _soundPlayer = DependencyResolver.GetSoundPlayer();
            _soundPlayer.CowbellSoundKey = StaticValues.Settings.MetronomeSoundKeyForCowbell;
            _soundPlayer.AccentSoundKey = StaticValues.Settings.MetronomeSoundKeyForAccent;
            _soundPlayer.HelperSoundKey = StaticValues.Settings.MetronomeSoundKeyForHelper;
            _soundPlayer.Initialize();

            _timer = DependencyResolver.GetTimer();
            _timer.OnTimerTicked += TickMetronome;
        }

        public void StartStopMetronome()
        {
            if (_isWorking)
            {
                _isWorking = false;
                _timer.Stop();

                // A value of -1 is sent where ticks send indexes 0 and up, so receivers can tell a
                // stop from any beat.
                MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", -1);
            }
            else
            {
                _isWorking = true;
                StartMetronome();
            }
        }

        private void StartMetronome()
        {
            _currentMetronomeTick = 0;
            // Suppresses OnBarLooped on the very first tick, so the event fires only when a full
            // bar has wrapped back to 0.
            _isBarLoopedEventAllowed = false;

            CalculateMetronomeParameters();
            _timer.Start();
        }

        private void CalculateMetronomeParameters()
        {
            // At tempo 120 this is (60 / 120) * 1,000,000 = 500,000. The default denominator 8
            // halves it to 250,000, which is passed to the timer.
            double tickShortestIntervalInNanoseconds = (60.0 / this.Tempo) * 1000000;

            // An unsupported denominator throws here after the setter has already stored it in
            // _meterDenominator.
            _metronomeTickDelay = CalculateMetronomeTickDelayIncludingHelperNotes((long)tickShortestIntervalInNanoseconds, this._meterDenominator);

            _timer.IntervalNanoseconds = _metronomeTickDelay;
        }

        private void TickMetronome(object sender, long tickTime)
        {
            // With numerator 4, OnBarLooped fires before ticks 4, 8 and so on, but not before tick
            // 0.
            if (_currentMetronomeTick == 0 && _isBarLoopedEventAllowed)
            {
                OnBarLooped?.Invoke(this, null);
            }

            // BeatPattern must be set before starting, since a null pattern throws here. A pattern
            // shorter than MeterNumerator leaves the remaining ticks silent with no diode message,
            // and characters past MeterNumerator are never reached.
            if (_currentMetronomeTick < BeatPattern.Length)
            {
                // Each character must be a digit, or the conversion throws. Only digits 0 to 3
                // match a case; any other digit plays nothing and sends no message.
                _currentSound = Convert.ToInt32(BeatPattern[_currentMetronomeTick].ToString());

                switch (_currentSound)
                {
                    case 3:
                        MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", _currentMetronomeTick);
                        _soundPlayer.Play(MetronomeSoundType.Cowbell);
                        break;
                    case 2:
                        MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", _currentMetronomeTick);
                        _soundPlayer.Play(MetronomeSoundType.Accent);
                        break;
                    case 1:
                        MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", _currentMetronomeTick);
                        _soundPlayer.Play(MetronomeSoundType.Helper);
                        break;
                    case 0:
                        MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", _currentMetronomeTick);
                        _soundPlayer.Play(MetronomeSoundType.NoSound);
                        break;
                }
            }

            // The index wraps at MeterNumerator, not at the pattern length. That wrap is what arms
            // OnBarLooped for the next tick 0.
            _currentMetronomeTick++;

            if (_currentMetronomeTick >= this.MeterNumerator)
            {
                _currentMetronomeTick = 0;
                _isBarLoopedEventAllowed = true;
            }
        }

        private long CalculateMetronomeTickDelayIncludingHelperNotes(long metronomeTickDelay, int meterDenominator)
        {
            // The quarter-note interval is divided by the number of subdivisions per quarter.
            // Denominator 12 splits each quarter into 3 ticks, and 24 splits it into 6.
            switch (meterDenominator)
            {
                case 4: return metronomeTickDelay; // note metronome delay
                case 8: return metronomeTickDelay / 2L; // note 2 halfs of metronome delay
                case 12: return metronomeTickDelay / 3L; // etc 3 thirds of metronome delay
                case 16: return metronomeTickDelay / 4L;
                case 20: return metronomeTickDelay / 5L;
                case 24: return metronomeTickDelay / 6L;
                default: throw new ArgumentException("Incorrect meter denominator.");
            }
        }

        public void Dispose()
        {
            // The timer is unsubscribed as well as stopped, so it no longer holds a reference to
            // TickMetronome.
            if (_timer != null)
            {
                _isWorking = false;
                _timer.Stop();
                _timer.OnTimerTicked -= TickMetronome;
            }
            _soundPlayer?.Dispose();
        }
    }
}
