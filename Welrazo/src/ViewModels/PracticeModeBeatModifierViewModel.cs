/*
 * Holds the practice-mode modifier choices and turns each call of ApplyMetronomeModifier into a
 * new tempo and beat pattern. Every numeric setting is written through to StaticValues.Settings
 * when set and read back in the constructor. OnPropertyChanged keeps the tempo modifiers mutually
 * exclusive and the two muters mutually exclusive, and checks the license before some of them turn
 * on. Activate creates the stopwatches that seconds-based units need, and Deactivate clears the
 * counters and drops the stopwatches. The caller must pass the returned tempo and pattern back
 * into the next call, because the bar counters count calls and the muted phase returns its input
 * unchanged until it ends.
 */
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Helpers;
using FormsHelper.Mvvm;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Welrazo.ViewModels {
    public class PracticeModeBeatModifierViewModel : ViewModelBase {
        #region Fields
        /// <summary>
        /// Values compared against the *UnitIndex fields: seconds are measured with a stopwatch,
        /// while bars count calls of ApplyMetronomeModifier.
        /// </summary>
        private const int SecondsModifierUnitIndex = 0;
        private const int BarsModifierUnitIndex = 1;

        /// <summary>
        /// Extra draws after the first one, so RandomizeTempo makes at most four draws.
        /// </summary>
        private const int RandomTempoMaxRetriesCount = 3;

        private readonly INavigation _navigation;
        /// <summary>
        /// Resolved only on first use, which happens inside the license dialog's action.
        /// </summary>
        private Lazy<IAnalyticsEventLogger> _analyticsEventLogger;

        private bool _isTempoIncreaseSelected;
        private bool _isTempoDecreaseSelected;
        private bool _isRandomTempoSelected;
        private bool _isMetronomeMuterSelected;
        private bool _isMetronomeRandomSoundsMuterSelected;

        private int _tempoModifier;
        private int _tempoModifierTriggerValue;
        private int _tempoModifierUnitIndex;

        private int _randomMinimumTempo;
        private int _randomMaximumTempo;

        private int _metronomeMuteDurationUnitIndex;
        private int _metronomeMuteTriggerValueUnitIndex;
        private int _barMuteDuration;
        private int _barMuteTrigger;

        private int _noteMuterProbability;

        private bool _hasFullPracticeModeLicense;

        /// <summary>
        /// The trigger stopwatch runs while waiting to mute, and the duration stopwatch runs while
        /// muted; Activate creates all three and Deactivate sets them to null.
        /// </summary>
        private Stopwatch _stopwatchForTempoModifier;
        private Stopwatch _stopwatchForBarMuteTrigger;
        private Stopwatch _stopwatchForBarMuteDuration;

        private bool _isActivated;
        /// <summary>
        /// Each counts calls of ApplyMetronomeModifier. The beat pattern counter is shared by the
        /// trigger and duration phases and is reset to 0 whenever the phase switches.
        /// </summary>
        private int _loopsElapsedForTempoModifier;
        private int _loopsElapsedForBeatPatternModifier;
        /// <summary>
        /// Selects the muter phase: false means waiting for the trigger, true means counting the
        /// mute duration.
        /// </summary>
        private bool _isBeatPatternMuted;
        /// <summary>
        /// The unmuted pattern that is restored when a mute ends and used as the source for random
        /// muting. It is also the payload of OnBeatModifierDisabled.
        /// </summary>
        private string _baseBeatPattern;
        /// <summary>
        /// Last pattern returned by random note muting. Input that differs from it is taken as a
        /// new base pattern.
        /// </summary>
        private string _lastRandomMutedBeatPattern;
        #endregion

        #region Events
        /// <summary>
        /// Raised with _baseBeatPattern when either muter is turned off, so a listener can put the
        /// unmuted pattern back; before any muting the payload is string.Empty.
        /// </summary>
        public event EventHandler<string> OnBeatModifierDisabled;
        #endregion

        #region Properties
        private IAnalyticsEventLogger AnalyticsEventLogger => _analyticsEventLogger.Value;

        public bool IsTempoIncreaseSelected {
            get { return _isTempoIncreaseSelected; }
            set {
                _isTempoIncreaseSelected = value;
                OnPropertyChanged();
                // IsAnyModifierSelected is computed from the five flags, so each flag setter also
                // notifies it.
                OnPropertyChanged(nameof(IsAnyModifierSelected));
            }
        }

        public bool IsTempoDecreaseSelected {
            get { return _isTempoDecreaseSelected; }
            set {
                _isTempoDecreaseSelected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnyModifierSelected));
            }
        }

        public bool IsRandomTempoSelected {
            get { return _isRandomTempoSelected; }
            set {
                _isRandomTempoSelected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnyModifierSelected));
            }
        }

        public bool IsMetronomeMuterSelected {
            get { return _isMetronomeMuterSelected; }
            set {
                _isMetronomeMuterSelected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnyModifierSelected));
                if (!value) {
                    // Sent only when the flag becomes false, so bindings that set it to true again
                    // do not raise it.
                    OnBeatModifierDisabled?.Invoke(this, _baseBeatPattern);
                }
                if (_isActivated) {
                    // Lets a seconds-based trigger start counting as soon as the muter is selected
                    // during a running session; Start on a stopwatch that is already running has
                    // no effect.
                    _stopwatchForBarMuteTrigger?.Start();
                }
            }
        }

        public bool IsMetronomeRandomSoundsMuterSelected {
            get { return _isMetronomeRandomSoundsMuterSelected; }
            set {
                _isMetronomeRandomSoundsMuterSelected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAnyModifierSelected));
                if (!value) {
                    OnBeatModifierDisabled?.Invoke(this, _baseBeatPattern);
                }
            }
        }

        public int TempoModifier {
            get { return _tempoModifier; }
            set {
                _tempoModifier = value;
                // Each numeric setter stores its value in StaticValues.Settings, and the
                // constructor reads it back from there on the next creation.
                StaticValues.Settings.PracticeModeStoredTempoModifier = value;
                OnPropertyChanged();
            }
        }

        public int TempoModifierTriggerValue {
            get { return _tempoModifierTriggerValue; }
            set {
                _tempoModifierTriggerValue = value;
                StaticValues.Settings.PracticeModeStoredTempoModifierTriggerValue = value;
                OnPropertyChanged();
            }
        }

        public int TempoModifierUnitIndex {
            get { return _tempoModifierUnitIndex; }
            set {
                _tempoModifierUnitIndex = value;
                StaticValues.Settings.PracticeModeStoredTempoModifierUnitIndex = value;
                OnPropertyChanged();
            }
        }

        public int RandomMinimumTempo {
            get { return _randomMinimumTempo; }
            set {
                _randomMinimumTempo = value;
                StaticValues.Settings.PracticeModeStoredRandomMinimumTempo = value;
                OnPropertyChanged();
            }
        }

        public int RandomMaximumTempo {
            get { return _randomMaximumTempo; }
            set {
                _randomMaximumTempo = value;
                StaticValues.Settings.PracticeModeStoredRandomMaximumTempo = value;
                OnPropertyChanged();
            }
        }

        public int MetronomeMuteTriggerValueUnitIndex {
            get { return _metronomeMuteTriggerValueUnitIndex; }
            set {
                _metronomeMuteTriggerValueUnitIndex = value;
                StaticValues.Settings.PracticeModeStoredMetronomeMuteTriggerValueUnitIndex = value;
                OnPropertyChanged();
            }
        }

        public int MetronomeMuteDurationUnitIndex {
            get { return _metronomeMuteDurationUnitIndex; }
            set {
                _metronomeMuteDurationUnitIndex = value;
                StaticValues.Settings.PracticeModeStoredMetronomeMuteDurationUnitIndex = value;
                OnPropertyChanged();
            }
        }

        public int BarMuteDuration {
            get { return _barMuteDuration; }
            set {
                _barMuteDuration = value;
                StaticValues.Settings.PracticeModeStoredBarMuteDuration = value;
                OnPropertyChanged();
            }
        }

        public int BarMuteTrigger {
            get { return _barMuteTrigger; }
            set {
                _barMuteTrigger = value;
                StaticValues.Settings.PracticeModeStoredBarMuteTrigger = value;
                OnPropertyChanged();
            }
        }

        public int NoteMuterProbability {
            get { return _noteMuterProbability; }
            set {
                _noteMuterProbability = value;
                StaticValues.Settings.PracticeModeStoredNoteMuterProbability = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor sets this to true. When it is false, turning on a guarded modifier shows
        /// the license dialog and the flag is set back to false.
        /// </summary>
        public bool HasFullPracticeModeLicense {
            get { return _hasFullPracticeModeLicense; }
            set {
                _hasFullPracticeModeLicense = value;
                OnPropertyChanged();
            }
        }

        public bool IsAnyModifierSelected {
            get { return IsTempoIncreaseSelected || IsTempoDecreaseSelected || IsRandomTempoSelected || IsMetronomeMuterSelected || IsMetronomeRandomSoundsMuterSelected; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Fields are assigned directly rather than through the setters, so loading raises no
        /// change notifications and writes nothing back to settings.
        /// </summary>
        public PracticeModeBeatModifierViewModel(INavigation navigation) {
            _navigation = navigation;

            _analyticsEventLogger = new Lazy<IAnalyticsEventLogger>(() => {
                return DependencyResolver.GetAnalyticsEventLogger();
            });

            _isTempoIncreaseSelected = false;
            _isTempoDecreaseSelected = false;
            _isMetronomeMuterSelected = false;
            _isMetronomeRandomSoundsMuterSelected = false;
            _tempoModifier = StaticValues.Settings.PracticeModeStoredTempoModifier;
            _tempoModifierTriggerValue = StaticValues.Settings.PracticeModeStoredTempoModifierTriggerValue;
            _tempoModifierUnitIndex = StaticValues.Settings.PracticeModeStoredTempoModifierUnitIndex;
            _randomMinimumTempo = StaticValues.Settings.PracticeModeStoredRandomMinimumTempo;
            _randomMaximumTempo = StaticValues.Settings.PracticeModeStoredRandomMaximumTempo;
            _metronomeMuteTriggerValueUnitIndex = StaticValues.Settings.PracticeModeStoredMetronomeMuteTriggerValueUnitIndex;
            _metronomeMuteDurationUnitIndex = StaticValues.Settings.PracticeModeStoredMetronomeMuteDurationUnitIndex;
            _barMuteDuration = StaticValues.Settings.PracticeModeStoredBarMuteDuration;
            _barMuteTrigger = StaticValues.Settings.PracticeModeStoredBarMuteTrigger;
            _noteMuterProbability = StaticValues.Settings.PracticeModeStoredNoteMuterProbability;
            _hasFullPracticeModeLicense = true;
            _isActivated = false;
            _loopsElapsedForTempoModifier = 0;
            _loopsElapsedForBeatPatternModifier = 0;
            _isBeatPatternMuted = false;
            _baseBeatPattern = string.Empty;
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Runs for every property change. Clearing a sibling flag re-enters this method with a
        /// false value, which matches no branch that acts. Reverting a flag after a failed license
        /// check re-enters the same way. The license check guards increase, random tempo and both
        /// muters, but not decrease.
        /// </summary>
        public override async void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // call base implementation
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsTempoIncreaseSelected)) {
                if (IsTempoIncreaseSelected && !await HasLicenseForFullPracticeModeAndShowInfoDialogAsync()) {
                    IsTempoIncreaseSelected = false;
                    return;
                }
                if (IsTempoIncreaseSelected) {
                    // The sibling flags are cleared only after a 300 ms wait, so for that time two
                    // tempo flags can both read true, and a call of ApplyMetronomeModifier made
                    // then applies both.
                    await Task.Delay(300);
                    IsTempoDecreaseSelected = false;
                    IsRandomTempoSelected = false;
                }
            }

            if (propertyName == nameof(IsTempoDecreaseSelected) && IsTempoDecreaseSelected) {
                await Task.Delay(300);
                IsTempoIncreaseSelected = false;
                IsRandomTempoSelected = false;
            }

            if (propertyName == nameof(IsRandomTempoSelected)) {
                if (IsRandomTempoSelected && !await HasLicenseForFullPracticeModeAndShowInfoDialogAsync()) {
                    IsRandomTempoSelected = false;
                    return;
                }
                if (IsRandomTempoSelected) {
                    await Task.Delay(300);
                    IsTempoIncreaseSelected = false;
                    IsTempoDecreaseSelected = false;
                }
            }

            if (propertyName == nameof(IsMetronomeMuterSelected)) {
                if (IsMetronomeMuterSelected && !await HasLicenseForFullPracticeModeAndShowInfoDialogAsync()) {
                    IsMetronomeMuterSelected = false;
                    return;
                }
                if (IsMetronomeMuterSelected) {
                    await Task.Delay(300);
                    IsMetronomeRandomSoundsMuterSelected = false;
                }
            }

            if (propertyName == nameof(IsMetronomeRandomSoundsMuterSelected)) {
                if (IsMetronomeRandomSoundsMuterSelected && !await HasLicenseForFullPracticeModeAndShowInfoDialogAsync()) {
                    IsMetronomeRandomSoundsMuterSelected = false;
                    return;
                }
                if (IsMetronomeRandomSoundsMuterSelected) {
                    await Task.Delay(300);
                    IsMetronomeMuterSelected = false;
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The tempo stopwatch starts at once. The trigger stopwatch starts only if the muter is
        /// already selected, and the duration stopwatch starts only when a mute begins. Counters
        /// are not reset here; Deactivate resets them.
        /// </summary>
        public void Activate() {
            _stopwatchForTempoModifier?.Stop();
            _stopwatchForBarMuteTrigger?.Stop();
            _stopwatchForBarMuteDuration?.Stop();
            _stopwatchForTempoModifier = new Stopwatch();
            _stopwatchForTempoModifier.Start();
            _stopwatchForBarMuteTrigger = new Stopwatch();
            _stopwatchForBarMuteDuration = new Stopwatch();
            _isActivated = true;
            if (_isMetronomeMuterSelected) {
                _stopwatchForBarMuteTrigger.Start();
            }
        }

        /// <summary>
        /// Once the stopwatches are null, the seconds-based tempo step is skipped by its null check
        /// until Activate is called again.
        /// </summary>
        public void Deactivate() {
            _loopsElapsedForTempoModifier = 0;
            _loopsElapsedForBeatPatternModifier = 0;
            _isBeatPatternMuted = false;
            _stopwatchForTempoModifier?.Stop();
            _stopwatchForTempoModifier = null;
            _stopwatchForBarMuteTrigger?.Stop();
            _stopwatchForBarMuteTrigger = null;
            _stopwatchForBarMuteDuration?.Stop();
            _stopwatchForBarMuteDuration = null;
            _isActivated = false;
        }

        /// <summary>
        /// Each call counts as one loop for units set to bars. Tempo changes are applied first,
        /// then the bar muter or the random note muter, and the tempo is passed through the helper
        /// last.
        /// </summary>
        public (int tempo, string beatPattern) ApplyMetronomeModifier(int tempo, string beatPattern) {
            if (_isTempoIncreaseSelected || _isTempoDecreaseSelected || _isRandomTempoSelected) {
                if (_stopwatchForTempoModifier != null && _tempoModifierUnitIndex == SecondsModifierUnitIndex) {
                    // For example, with a trigger of 10 and 10.2 s elapsed, the stopwatch restarts
                    // and an increase of 5 turns 120 into 125. The next change then comes 10 s
                    // later.
                    if (_stopwatchForTempoModifier.Elapsed.TotalSeconds >= TempoModifierTriggerValue) {
                        _stopwatchForTempoModifier.Restart();
                        if (_isTempoIncreaseSelected) {
                            tempo += TempoModifier;
                        }
                        if (_isTempoDecreaseSelected) {
                            tempo -= TempoModifier;
                        }
                        if (_isRandomTempoSelected) {
                            tempo = RandomizeTempo(tempo, RandomMinimumTempo, RandomMaximumTempo);
                        }
                    }
                }
                // With a trigger of 4, calls 1 to 3 leave the tempo alone; the 4th call applies
                // the change and resets the counter.
                if (_tempoModifierUnitIndex == BarsModifierUnitIndex) {
                    _loopsElapsedForTempoModifier++;
                    if (_loopsElapsedForTempoModifier >= TempoModifierTriggerValue) {
                        _loopsElapsedForTempoModifier = 0;
                        if (_isTempoIncreaseSelected) {
                            tempo += TempoModifier;
                        }
                        if (_isTempoDecreaseSelected) {
                            tempo -= TempoModifier;
                        }
                        if (_isRandomTempoSelected) {
                            tempo = RandomizeTempo(tempo, RandomMinimumTempo, RandomMaximumTempo);
                        }
                    }
                }
            }

            // The muter alternates between a waiting phase, which ends when the trigger is reached
            // and the bar is muted, and a muted phase, which ends when the duration is reached and
            // the base pattern is restored.
            if (_isMetronomeMuterSelected) {
                if (!_isBeatPatternMuted) {
                    // Bars trigger
                    if (_metronomeMuteTriggerValueUnitIndex == BarsModifierUnitIndex) {
                        _loopsElapsedForBeatPatternModifier++;
                        if (_loopsElapsedForBeatPatternModifier >= BarMuteTrigger) {
                            _loopsElapsedForBeatPatternModifier = 0;
                            // The base is kept when the incoming pattern is reported as muted, so
                            // an all-zero pattern fed back from an earlier mute does not replace
                            // the real one.
                            if (_baseBeatPattern == string.Empty || !StaticHelpers.IsBeatPatternMuted(beatPattern)) {
                                _baseBeatPattern = beatPattern;
                            }
                            _isBeatPatternMuted = true;
                            beatPattern = CreateMutedBar(beatPattern);
                            // A duration counted in bars needs no stopwatch, because the shared
                            // counter has just been reset and counts the muted calls.
                            if (_metronomeMuteDurationUnitIndex == SecondsModifierUnitIndex) {
                                _stopwatchForBarMuteDuration.Reset();
                                _stopwatchForBarMuteDuration.Start();
                            }
                        }
                    }
                    // Seconds trigger
                    if (_metronomeMuteTriggerValueUnitIndex == SecondsModifierUnitIndex) {
                        if (_stopwatchForBarMuteTrigger.Elapsed.TotalSeconds >= BarMuteTrigger) {
                            if (_baseBeatPattern == string.Empty || !StaticHelpers.IsBeatPatternMuted(beatPattern)) {
                                _baseBeatPattern = beatPattern;
                            }
                            _isBeatPatternMuted = true;
                            beatPattern = CreateMutedBar(beatPattern);
                            _stopwatchForBarMuteDuration.Reset();
                            _stopwatchForBarMuteDuration.Start();
                            // Stopped so that time spent muted does not count toward the next
                            // trigger; it is reset and restarted when the mute ends.
                            _stopwatchForBarMuteTrigger.Stop();
                        }
                    }
                }
                else {
                    // Bars duration
                    if (_metronomeMuteDurationUnitIndex == BarsModifierUnitIndex) {
                        _loopsElapsedForBeatPatternModifier++;
                        if (_loopsElapsedForBeatPatternModifier >= BarMuteDuration) {
                            _loopsElapsedForBeatPatternModifier = 0;
                            beatPattern = _baseBeatPattern;
                            _isBeatPatternMuted = false;
                            // A bar-based trigger needs no restart, because it counts with the
                            // counter that was just reset.
                            if (_metronomeMuteTriggerValueUnitIndex == SecondsModifierUnitIndex) {
                                _stopwatchForBarMuteTrigger.Reset();
                                _stopwatchForBarMuteTrigger.Start();
                            }
                        }
                    }
                    // Seconds duration
                    if (_metronomeMuteDurationUnitIndex == SecondsModifierUnitIndex) {
                        if (_stopwatchForBarMuteDuration.Elapsed.TotalSeconds >= BarMuteDuration) {
                            beatPattern = _baseBeatPattern;
                            _isBeatPatternMuted = false;
                            _stopwatchForBarMuteTrigger.Reset();
                            _stopwatchForBarMuteTrigger.Start();
                            _stopwatchForBarMuteDuration.Stop();
                        }
                    }
                }
            }

            // Each call rebuilds the output from the base, so muted notes do not add up across
            // calls. With NoteMuterProbability 25, each character becomes '0' with a chance of
            // 0.25.
            if (_isMetronomeRandomSoundsMuterSelected) {
                // An input equal to the last output is taken as this method's own result, so the
                // base is kept. Any other input means the pattern changed, so it becomes the new
                // base.
                if (_baseBeatPattern == string.Empty || beatPattern != _lastRandomMutedBeatPattern) {
                    _baseBeatPattern = beatPattern;
                }
                var probability = (double)NoteMuterProbability / 100;
                var rnd = new Random();
                var resultBeatPattern = new StringBuilder();
                foreach (char ch in _baseBeatPattern) {
                    if (rnd.NextDouble() < probability) {
                        resultBeatPattern.Append("0");
                    }
                    else {
                        resultBeatPattern.Append(ch);
                    }
                }
                beatPattern = resultBeatPattern.ToString();
                _lastRandomMutedBeatPattern = beatPattern;
            }

            // The tempo is passed by reference to the helper, which may change it before it is
            // returned.
            StaticHelpers.CorrectMaximumMinimumTempoValues(ref tempo);
            return (tempo, beatPattern);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Draws uniformly from min to max inclusive; max + 1 is used because Random.Next excludes
        /// its upper bound. When the range is wider than 20, it redraws up to three times to land
        /// at least 20 away from the current tempo. For example, with a current tempo of 120 and a
        /// range of 100 to 160, a draw of 130 is redrawn and a draw of 145 is returned. If every
        /// draw misses, the last draw is returned.
        /// </summary>
        private int RandomizeTempo(int currentTempo, int min, int max) {
            try {
                var rnd = new Random();
                var tempoValue = rnd.Next(min, max + 1);

                if (max - min > 20) {
                    if (Math.Abs(tempoValue - currentTempo) >= 20) {
                        return tempoValue;
                    }
                    else {
                        for (var i = 0; i < RandomTempoMaxRetriesCount; i++) {
                            tempoValue = rnd.Next(min, max + 1);
                            if (Math.Abs(tempoValue - currentTempo) >= 20) {
                                return tempoValue;
                            }
                        }
                    }
                }
                return tempoValue;
            }
            catch (Exception) {
                // Random.Next throws when min is greater than max + 1, for instance when stored
                // settings have min above max; min is returned in that case.
                return min;
            }
        }

        /// <summary>
        /// Returns a string of '0' characters with the same length as the input; an empty input
        /// gives an empty result.
        /// </summary>
        private string CreateMutedBar(string beatPattern) {
            var mutedBeatPattern = new StringBuilder();
            foreach (char ch in beatPattern) {
                mutedBeatPattern.Append("0");
            }
            return mutedBeatPattern.ToString();
        }

        /// <summary>
        /// Returns true when licensed. Otherwise it awaits a dialog whose action opens
        /// OfflineModeSettings and logs the premium prompt, and then returns false, which makes the
        /// caller revert the flag.
        /// </summary>
        private async Task<bool> HasLicenseForFullPracticeModeAndShowInfoDialogAsync() {
            if (!HasFullPracticeModeLicense) {
                await DialogHelpers.ShowCustomActionDialog(Strings.AppResources.LicenseInfoDialogHeader, Strings.AppResources.LicenseInfoMissingFeature, Strings.AppResources.PagenameOfflineModeSettings, async () => {
                    await NavigationHelper.NavigateOnce(_navigation, new OfflineModeSettings());
                    AnalyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(GetWelrazoPremiumPromptReason.MissingFullPracticeMode);
                });
                return false;
            }
            return true;
        }
        #endregion
    }
}
