/*
 * Backs a volume settings screen. Metronome and speech volumes read and write the shared
 * StaticValues.Settings, and two commands play a sample metronome bar and speak sample text. The
 * metronome is created lazily when the sample is played and disposed when it raises OnBarLooped,
 * when it is played again after stopping, or through DisposeMetronome. TestSpeechSynthesis does
 * nothing until InitializeSpeechEngine has run, and DisposeSpeechEngine releases that engine.
 */
using System;
using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Welrazo.Timing;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    public class SoundsVolumeSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Null whenever no sample is set up; it is created in InitializeMetronome and set back to
        /// null in DisposeMetronome.
        /// </summary>
        private IMetronome _metronome;
        private ISpeechEngine _speechEngine;
        private string _speechSynthesisSampleText;

        #region Properties

        public int MetronomeVolume
        {
            get
            {
                return StaticValues.Settings.MetronomeSoundVolumePercent;
            }

            set
            {
                StaticValues.Settings.MetronomeSoundVolumePercent = value;
                OnPropertyChanged(nameof(MetronomeVolume));
                // MetronomeVolumePercent is derived from this value, so its binding must be
                // notified as well.
                OnPropertyChanged(nameof(MetronomeVolumePercent));
                // StartStopMetronome toggles, so a sample that is playing is stopped here when the
                // volume changes; it is not disposed.
                if (_metronome != null)
                {
                    if (_metronome.IsWorking)
                    {
                        _metronome.StartStopMetronome();
                    }
                }
            }
        }

        public int SpeechSynthesisVolume
        {
            get
            {
                return StaticValues.Settings.SpeechSynthesisVolumePercent;
            }

            set
            {
                // Only the setting is stored here. An existing speech engine picks up the new
                // volume at the next TestSpeechSynthesis call, which copies it over.
                StaticValues.Settings.SpeechSynthesisVolumePercent = value;
                OnPropertyChanged(nameof(SpeechSynthesisVolume));
                OnPropertyChanged(nameof(SpeechSynthesisVolumePercent));
            }
        }

        public string SpeechSynthesisSampleText
        {
            get => _speechSynthesisSampleText;
            set
            {
                _speechSynthesisSampleText = value;
                OnPropertyChanged(nameof(SpeechSynthesisSampleText));
            }
        }

        public string MetronomeVolumePercent
        {
            get
            {
                // For example, a volume of 75 is shown as "75%".
                return string.Format("{0}%", MetronomeVolume);
            }
        }

        public string SpeechSynthesisVolumePercent
        {
            get
            {
                return string.Format("{0}%", SpeechSynthesisVolume);
            }
        }

        #endregion

        #region Commands

        public ICommand PlaySampleMetronomeBarCommand { get; set; }
        public ICommand TestSpeechSynthesisCommand { get; set; }

        #endregion

        public SoundsVolumeSettingsViewModel()
        {
            SpeechSynthesisSampleText = AppResources.SampleSpeechSynthesisTest;
            PlaySampleMetronomeBarCommand = new DelegateCommand(PlaySampleMetronomeBar);
            TestSpeechSynthesisCommand = new DelegateCommand(TestSpeechSynthesis);
        }

        #region Inits

        /// <summary>
        /// Initializes the metronome.
        /// </summary>
        private void InitializeMetronome()
        {
            // The guard keeps repeated calls from creating a second instance or subscribing the
            // handler twice.
            if (_metronome == null)
            {
                _metronome = DependencyResolver.LocalGetMetronome();
                _metronome.OnBarLooped += Metronome_OnBarLooped;
            }
        }

        /// <summary>
        /// Initializes the speech engine.
        /// </summary>
        public void InitializeSpeechEngine()
        {
            // Once the engine exists, later calls skip everything. Locale, volume and pan are
            // therefore read from settings only when the engine is first created, and a balance
            // changed afterwards does not reach Pan until the engine is disposed and recreated.
            if (_speechEngine == null)
            {
                _speechEngine = DependencyResolver.GetSpeechEngine();
                _speechEngine.SetLocale(AppResources.Culture.Name);
                _speechEngine.Volume = StaticValues.Settings.SpeechSynthesisVolumePercent;
                // Left maps to pan -1, Right to 1, and any other value, including Center, to 0.
                switch (Helpers.StaticValues.Settings.MetronomeSoundBalance)
                {
                    case MetronomeSoundBalance.Left:
                        _speechEngine.Pan = -1;
                        break;
                    case MetronomeSoundBalance.Right:
                        _speechEngine.Pan = 1;
                        break;
                    default: /* MetronomeSoundBalance.Balance */
                        _speechEngine.Pan = 0;
                        break;
                }
                // Initialize is called only after locale, volume and pan have been set.
                _speechEngine.Initialize();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Plays the sample metronome bar.
        /// </summary>
        private void PlaySampleMetronomeBar(object obj)
        {
            // A second press while the sample is playing stops it through the toggle but leaves
            // the instance alive.
            if (_metronome?.IsWorking == true)
            {
                _metronome.StartStopMetronome();
            }
            else
            {

                // Otherwise any stopped instance is disposed and a new one is created, so each
                // play starts from a fresh metronome.
                DisposeMetronome();
                InitializeMetronome();

                // The sample is a bar of 8/8 at tempo 120. The beat pattern has eight characters,
                // matching the numerator of 8.
                _metronome.MeterNumerator = 8;
                _metronome.MeterDenominator = 8;
                _metronome.Tempo = 120;
                _metronome.BeatPattern = "31212121";

                // Playback stops on its own when OnBarLooped fires, because the handler below
                // stops and disposes the metronome.
                _metronome.StartStopMetronome();
            }
        }

        /// <summary>
        /// Speaks the sample text.
        /// </summary>
        private void TestSpeechSynthesis(object obj)
        {
            // Nothing is spoken if InitializeSpeechEngine has not run or if the sample text is
            // empty or whitespace.
            if (_speechEngine != null && !string.IsNullOrWhiteSpace(SpeechSynthesisSampleText))
            {
                // The volume is refreshed from settings before each utterance, because the engine
                // only read it once at creation.
                _speechEngine.Volume = SpeechSynthesisVolume;
                _speechEngine?.Speak(SpeechSynthesisSampleText);
            }
        }

        #endregion

        #region Subscribers

        /// <summary>
        /// Ends the sample at the first looped bar: the metronome is stopped if it is still working
        /// and then always disposed.
        /// </summary>
        private void Metronome_OnBarLooped(object sender, EventArgs e)
        {
            if (_metronome != null)
            {
                if (_metronome.IsWorking)
                {
                    _metronome.StartStopMetronome();
                }
            }
            DisposeMetronome();
        }

        #endregion

        #region Disposers
        /// <summary>
        /// Disposes the metronome.
        /// </summary>
        public void DisposeMetronome()
        {
            if (_metronome != null)
            {
                // The handler is detached before disposal so the old instance cannot call back
                // into this view model. Setting the field to null makes later calls no-ops and
                // lets InitializeMetronome create a new instance.
                _metronome.OnBarLooped -= Metronome_OnBarLooped;
                _metronome.Dispose();
                _metronome = null;
            }
        }

        /// <summary>
        /// Disposes the speech engine.
        /// </summary>
        public void DisposeSpeechEngine()
        {
            if (_speechEngine != null)
            {
                _speechEngine.Dispose();
                // Clearing the field lets a later InitializeSpeechEngine build and configure a
                // fresh engine from the current settings.
                _speechEngine = null;
            }
        }

        #endregion
    }
}
