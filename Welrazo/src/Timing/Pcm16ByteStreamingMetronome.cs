/*
 * Plays a live metronome through a sound stream manager. Three click sounds are loaded from assets
 * and handed to an IMetronomeRenderer<byte>, and a background loop keeps asking the renderer for
 * the next tick and writing it to the manager. The tempo, meter and pattern setters push all four
 * values into the renderer and recompute its tick length. Played ticks come back from the manager
 * through OnTickPlayed and are broadcast through MessagingCenter under "MetronomeDiodeLit", with
 * -1 sent on stop. StartStopMetronome toggles between running and stopped.
 */
using Welrazo.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using DependencyResolver = Welrazo.Helpers.DependencyResolver;
using StaticValues = Welrazo.Helpers.StaticValues;

namespace Welrazo.Timing
{
    public class Pcm16ByteStreamingMetronome : IMetronome, IDisposable, IMetronomeDiodeLighter
    {
        public event EventHandler OnBarLooped;

        /// <summary>
        /// Bytes skipped at the start of each asset, the size of a canonical WAV header, so only
        /// PCM data reaches the renderer.
        /// </summary>
        private const int WaveMetadataLength = 44;

        private object _locker;
        private Thread _streamStreamerThread;

        private volatile int _tempo;
        private volatile int _meterNumerator;
        private volatile int _meterDenominator;
        private volatile string _beatPattern;

        private ISoundAssetsProvider _soundAssetsProvider;
        private ISoundStreamManager _soundStreamManager;
        private IMetronomeRenderer<byte> _metronomeRenderer;
        private bool _isSoundStreamerDisposed;
        private byte[] _cowbellBytes;
        private byte[] _accentBytes;
        private byte[] _helperBytes;

        private volatile bool _isWorking;
        /// <summary>
        /// Lets the stream loop tell the first bar's tick 0 apart from a wrapped tick 0, so
        /// OnBarLooped fires only after a full bar.
        /// </summary>
        private bool _hasRenderedFirstTick;

        public bool IsWorking => _isWorking;

        public int Tempo
        {
            get => _tempo;
            set
            {
                _tempo = value;
                RefreshRendererMetronomeSettings();
            }
        }
        public int MeterDenominator
        {
            get => _meterDenominator;
            set
            {
                _meterDenominator = value;
                RefreshRendererMetronomeSettings();
            }
        }
        public int MeterNumerator
        {
            get => _meterNumerator;
            set
            {
                _meterNumerator = value;
                RefreshRendererMetronomeSettings();
            }
        }
        public string BeatPattern
        {
            get => _beatPattern;
            set
            {
                _beatPattern = value;
                RefreshRendererMetronomeSettings();
            }
        }

        public Pcm16ByteStreamingMetronome(ISoundAssetsProvider soundAssetsProvider, IMetronomeRenderer<byte> metronomeRenderer)
        {
            _soundAssetsProvider = soundAssetsProvider;
            _metronomeRenderer = metronomeRenderer;

            _meterNumerator = 8;
            _tempo = 120;
            _meterDenominator = 8;

            _locker = new object();
            _isWorking = false;
            // Starts marked as disposed so InitializeSoundStreamer creates a manager during
            // construction.
            _isSoundStreamerDisposed = true;
            _cowbellBytes = null;
            _accentBytes = null;
            _helperBytes = null;

            InitializeSoundStreamer();
        }

        private void InitializeSoundStreamer()
        {
            // A new manager and sound set are built only when none exists, the old one was marked
            // disposed, or the settings flagged the sound set as changed; the flag is cleared at
            // once.
            if (_soundStreamManager == null || _isSoundStreamerDisposed || StaticValues.IsMetronomeSoundSetDirty)
            {
                StaticValues.IsMetronomeSoundSetDirty = false;

                _soundStreamManager = DependencyResolver.GetSoundStreamManager();
                _soundStreamManager.SoundBalance = StaticValues.Settings.MetronomeSoundBalance;
                _soundStreamManager.SoundVolumePercent = StaticValues.Settings.MetronomeSoundVolumePercent;
                _soundStreamManager.OnTickPlayed += SoundStreamer_OnBeatPlayed;
                LoadSounds();

                _isSoundStreamerDisposed = false;
            }

            // Runs on every call, including when the existing manager is kept.
            _soundStreamManager.InitializeRenderingEngine(Enums.SoundStreamPcmMode.Pcm16bit);
        }

        private void LoadSounds()
        {
            // Reads each configured sound with the 44-byte header removed; the renderer's setters
            // clear its caches, so the new sounds are used from the next tick.
            _cowbellBytes = _soundAssetsProvider.ReadSoundAsset(StaticValues.Settings.MetronomeSoundKeyForCowbell, WaveMetadataLength);
            _accentBytes = _soundAssetsProvider.ReadSoundAsset(StaticValues.Settings.MetronomeSoundKeyForAccent, WaveMetadataLength);
            _helperBytes = _soundAssetsProvider.ReadSoundAsset(StaticValues.Settings.MetronomeSoundKeyForHelper, WaveMetadataLength);

            _metronomeRenderer.CowbellSamples = _cowbellBytes;
            _metronomeRenderer.AccentSamples = _accentBytes;
            _metronomeRenderer.HelperSamples = _helperBytes;
            _metronomeRenderer.TargetPlayerFrameRate = 44100;
            _metronomeRenderer.TargetPlayerSamplesPerFrameChannel = 2;
            _metronomeRenderer.TargetPlayerChannels = 2;
        }

        public void StartStopMetronome()
        {
            if (_isWorking)
            {
                // Clearing the flag first lets the stream loop end at its next check; the -1 then
                // tells listeners that no tick is lit.
                _isWorking = false;
                _soundStreamManager.Stop();
                _soundStreamManager.Dispose();
                _streamStreamerThread = null;

                MessagingCenter.Send(this as IMetronomeDiodeLighter, "MetronomeDiodeLit", -1);

                InitializeSoundStreamer();

                return;
            }

            // This is the same condition InitializeSoundStreamer checks: a missing manager, a
            // disposed flag or a changed sound set.
            if (_soundStreamManager == null || _isSoundStreamerDisposed || StaticValues.IsMetronomeSoundSetDirty)
            {
                InitializeSoundStreamer();
            }

            _isWorking = true;
            StartMetronome();
        }

        private void StartMetronome()
        {
            // Resets the renderer to the bar's first tick and clears the first-tick flag before
            // the thread starts, so the first bar is not reported as a loop.
            _metronomeRenderer.CurrentMetronomeTick = 0;
            _hasRenderedFirstTick = false;
            _soundStreamManager.Play();
            lock (_locker)
            {
                // The thread runs RenderMetronomeStream only until its first await that does not
                // complete at once; because of ConfigureAwait(false), the rest of the loop
                // continues on whichever thread completes that write.
                _streamStreamerThread = new Thread(() => { RenderMetronomeStream().ConfigureAwait(false); });
                _streamStreamerThread.Priority = ThreadPriority.Highest;
                _streamStreamerThread.IsBackground = true;
                _streamStreamerThread.Start();
            }
        }

        private void SoundStreamer_OnBeatPlayed(object sender, int tickPlayed)
        {
            MessagingCenter.Send(this as IMetronomeDiodeLighter, "MetronomeDiodeLit", tickPlayed);
        }

        private async Task RenderMetronomeStream()
        {
            byte[] cuttedBytes = null;
            int currentTick = 0;
            while (_isWorking)
            {
                // Tick 0 after the first render means the renderer has wrapped and a bar has just
                // finished; a handler may stop the metronome, so the flag is checked again before
                // rendering more.
                if (_metronomeRenderer.CurrentMetronomeTick == 0 && _hasRenderedFirstTick)
                {
                    OnBarLooped?.Invoke(this, null);
                    if (!_isWorking)
                    {
                        return;
                    }
                }

                // The tick index is read before RenderNextTick advances it, so the index passed
                // with the samples is the tick they were rendered for.
                currentTick = _metronomeRenderer.CurrentMetronomeTick;
                cuttedBytes = _metronomeRenderer.RenderNextTick();
                // The second argument is the tick's bytes divided by bytes per sample times
                // channels, i.e. frames; e.g. a 22048-byte tick at 2 × 2 gives 5512.
                await _soundStreamManager.WriteAsync(cuttedBytes, _metronomeRenderer.CurrentTickSamplesCount / (_metronomeRenderer.TargetPlayerSamplesPerFrameChannel * _metronomeRenderer.TargetPlayerChannels), currentTick).ConfigureAwait(false);

                if (!_hasRenderedFirstTick)
                {
                    _hasRenderedFirstTick = true;
                }
            }
        }

        /// <summary>
        /// Every setter copies all four values, so setting one also pushes the current values of
        /// the others; RefreshRendererState then recomputes the tick length from them.
        /// </summary>
        private void RefreshRendererMetronomeSettings()
        {
            _metronomeRenderer.MetronomeSettings.Tempo = Tempo;
            _metronomeRenderer.MetronomeSettings.MeterNumerator = MeterNumerator;
            _metronomeRenderer.MetronomeSettings.MeterDenominator = MeterDenominator;
            _metronomeRenderer.MetronomeSettings.BeatPattern = BeatPattern;

            _metronomeRenderer.RefreshRendererState();
        }

        /// <summary>
        /// Stops the loop and unsubscribes before disposing the manager, so its tick events no
        /// longer reach this instance; the disposed flag makes a later start create a new manager.
        /// </summary>
        public void Dispose()
        {
            _isWorking = false;
            if (_soundStreamManager != null)
            {
                _soundStreamManager.OnTickPlayed -= SoundStreamer_OnBeatPlayed;
            }
            _soundStreamManager?.Dispose();
            _metronomeRenderer?.Dispose();
            _isSoundStreamerDisposed = true;
        }
    }
}
