/*
 * Plays an audio track in step with a rendered metronome by mixing both, one metronome tick at a
 * time, and writing the result to the sound stream manager. InitializePlayback loads the click
 * sounds into the renderer, applies the first sequence, opens a decoder for the track and seeks to
 * bar 1. Play then seeks to the current bar and starts a loop that plays any count-in bars as
 * metronome alone, then reads, mixes and writes track blocks. A semaphore serialises renderer
 * setup, decoder seeks and each mix step, and a generation counter lets a newer Play end an older
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.MetronomeAudioTrack.Models;
using Welrazo.MetronomeAudioTrack.Engine.AudioDecoders;
using Welrazo.MultilayerAudio.Models;
using Welrazo.Timing;
using Xamarin.Forms;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public class AudioTrackMetronomePlayer : IAudioTrackMetronomePlayer, IMetronomeDiodeLighter
    {
        #region Fields

        private readonly ISoundStreamManager _soundStreamManager;
        private readonly ISoundAssetsProvider _soundAssetsProvider;
        private readonly IMetronomeRenderer<float> _metronomeRenderer;

        /// <summary>
        /// Held around renderer setup, decoder seeks and reopening, buffer reallocation and each
        /// mix step, so a bar seek from another thread never changes tick size or decoder position
        /// halfway through a mixed tick.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim;
        /// <summary>
        /// Set by SetPlayerCurrentBarNumber after a seek, so that the first tick written afterwards
        /// does not advance the counters again; the seek has already set them to the target bar.
        /// </summary>
        private volatile bool _hasFinishedFastForward;

        private IAudioDecoder _audioDecoder;
        private object _locker;
        private volatile bool _isPlaying;
        private volatile int _remainingCountInBars;
        private volatile int _currentMetronomeBar;
        private Thread _audioMixingThread;
        private volatile int _currentSequenceIndex;
        private volatile int _currentSequenceRemainingLoops;
        /// <summary>
        /// Incremented by each Play; a mixing loop started with an older value stops at its next
        /// check and no longer touches the counters.
        /// </summary>
        private volatile int _playbackGeneration;
        /// <summary>
        /// Total bar count over all sequences, the sum of their LoopCount values; for loop counts
        /// of 2 and 3 it is 5. This is the upper bound for CurrentMetronomeBar.
        /// </summary>
        private int _metronomeLength;

        // Properties
        private IList<AudioTrackMetronomeSequence> _audioTrackMetronomeSequences;
        private AudioTrackMetronomeSettings _audioTrackMetronomeSettings;
        private Stream _customAudioTrackStream;
        private string _audioTrackPath;
        private double _playbackSpeed;

        #endregion

        #region Events

        /// <summary>
        /// Raised at each bar boundary, both during count-in and during playback, and once more
        /// when a looped track jumps back to bar 1.
        /// </summary>
        public event EventHandler OnBarLooped;
        /// <summary>
        /// Raised when a non-looped track passes its last bar, or at once by Play when the track
        /// path is "audio".
        /// </summary>
        public event EventHandler OnCurrentTrackEnded;

        #endregion

        #region Properties

        public IList<AudioTrackMetronomeSequence> AudioTrackMetronomeSequences
        {
            get => _audioTrackMetronomeSequences;
            set
            {
                _audioTrackMetronomeSequences = value;
                // Kept in step with the list so the bar clamp in CurrentMetronomeBar and the
                // end-of-track check always use the current sequences; a null list gives 0.
                _metronomeLength = value != null ? value.Sum(s => s.LoopCount) : 0;
            }
        }

        public AudioTrackMetronomeSettings AudioTrackMetronomeSettings => _audioTrackMetronomeSettings;
        public Stream CustomAudioTrackStream { get => _customAudioTrackStream; set => _customAudioTrackStream = value; }
        public string AudioTrackPath { get => _audioTrackPath; set => _audioTrackPath = value; }

        public double PlaybackSpeed
        {
            get => _playbackSpeed;
            set
            {
                _playbackSpeed = value;
                // Pushed to the manager at once, and again in InitializePlayback after the
                // rendering engine is created.
                SetSoundStreamManagerCurrentPlaybackSpeed();
            }
        }

        public bool IsPlaying => _isPlaying;
        /// <summary>
        /// Indexes the list by the index that the mixing loop moves forward; it is null only when
        /// no list is set.
        /// </summary>
        public AudioTrackMetronomeSequence CurrentSequence => _audioTrackMetronomeSequences?[_currentSequenceIndex];
        public int RemainingCountInBars => _remainingCountInBars;
        public int CurrentMetronomeBar
        {
            get => _currentMetronomeBar;
            set
            {
                // Ignoring an unchanged value avoids a redundant seek, and the two checks below
                // ignore pushes past an edge that is already reached. With 8 bars and the current
                // bar at 8, setting 9 does nothing, while from bar 5 a value of 12 is clamped to 8
                // and causes a seek.
                if (_currentMetronomeBar == value)
                    return;

                if (_currentMetronomeBar == 1 && value < 1)
                    return;

                if (_currentMetronomeBar == _metronomeLength && value > _metronomeLength)
                    return;

                if (value < 1)
                    _currentMetronomeBar = 1;
                else if (value > _metronomeLength)
                    _currentMetronomeBar = _metronomeLength;
                else
                    _currentMetronomeBar = value;

                // Seeks the decoder and renderer to the start of the clamped bar and resets the
                // sequence counters to match.
                SetPlayerCurrentBarNumber(_currentMetronomeBar);
            }
        }
        public int CurrentSequenceIndex => _currentSequenceIndex;
        public int CurrentSequenceRemainingLoops => _currentSequenceRemainingLoops;
        public int MetronomeLength => _metronomeLength;

        #endregion

        public AudioTrackMetronomePlayer(
            ISoundStreamManager soundStreamManager,
            ISoundAssetsProvider soundAssetsProvider,
            IMetronomeRenderer<float> metronomeRenderer)
        {
            _soundStreamManager = soundStreamManager;
            _soundAssetsProvider = soundAssetsProvider;
            _metronomeRenderer = metronomeRenderer;
            _audioTrackMetronomeSettings = new AudioTrackMetronomeSettings();

            _locker = new object();

            _playbackSpeed = 1.0;
            _isPlaying = false;
            _customAudioTrackStream = null;
            _remainingCountInBars = 0;
            _currentMetronomeBar = 0;
            _currentSequenceIndex = 0;
            _currentSequenceRemainingLoops = 0;

            _semaphoreSlim = new SemaphoreSlim(1, 1);
            _hasFinishedFastForward = false;
        }

        public void InitializePlayback()
        {
            // No decoder or renderer setup happens when the path is "audio" or when neither a path
            // nor a custom stream is set; Play handles "audio" by reporting the track as ended.
            if (_audioTrackPath == "audio"
                || (string.IsNullOrEmpty(_audioTrackPath) && _customAudioTrackStream == null))
                return;

            // First needs a non-empty sequence list; the counters begin with the whole first
            // sequence still to play.
            var firstSequence = _audioTrackMetronomeSequences.First();
            _currentSequenceRemainingLoops = firstSequence.LoopCount;
            _currentSequenceIndex = 0;

            InitializeMetronomeRenderer();
            SetupMetronomeRenderer(firstSequence);
            // The decoder has to exist before SetPlayerCurrentBarNumber below, since that call
            // reads the decoder's FrameSize to compute bar offsets.
            InitializeAudioDecoder();

            _soundStreamManager.SoundBalance = Enums.MetronomeSoundBalance.Center;
            _soundStreamManager.SoundVolumePercent = 100;
            _soundStreamManager.OnTickPlayed += SoundStreamManager_OnTickPlayed;
            // The engine is created here in float mode, matching the float buffers that the mixing
            // loop writes.
            _soundStreamManager.InitializeRenderingEngine(SoundStreamPcmMode.PcmFloat);
            SetSoundStreamManagerCurrentPlaybackSpeed();
            // Seeks the track and renderer to bar 1 and sets the bar, sequence and loop counters.
            SetPlayerCurrentBarNumber(1);
        }

        private void InitializeMetronomeRenderer()
        {
            // The target format is set before the click samples are assigned, since the renderer
            // builds ticks for this rate and channel count.
            _metronomeRenderer.TargetPlayerFrameRate = 44100;
            _metronomeRenderer.TargetPlayerSamplesPerFrameChannel = 1;
            _metronomeRenderer.TargetPlayerChannels = 2;

            // Metronome sounds' samples are in pcm 16 bit.
            // float len is len / (16 / 8). We need a float array where len = (8 / 16) * byte[] len
            var internalCowbellByteArray = _soundAssetsProvider.ReadSoundAsset(Helpers.StaticValues.Settings.MetronomeSoundKeyForCowbell, 44);
            var internalAccentByteArray = _soundAssetsProvider.ReadSoundAsset(Helpers.StaticValues.Settings.MetronomeSoundKeyForAccent, 44);
            var internalHelperByteArray = _soundAssetsProvider.ReadSoundAsset(StaticValues.Settings.MetronomeSoundKeyForHelper, 44);

            // The divisor is the channel count, which is 2 here and matches two bytes per 16-bit
            // sample, so a 1000-byte asset gives 500 floats.
            var internalCowbellFloatArray = new float[internalCowbellByteArray.Length / _metronomeRenderer.TargetPlayerChannels];
            var internalAccentFloatArray = new float[internalAccentByteArray.Length / _metronomeRenderer.TargetPlayerChannels];
            var internalHelperFloatArray = new float[internalHelperByteArray.Length / _metronomeRenderer.TargetPlayerChannels];

            AudioDataOperations.ConvertPcm16ByteToFloat(internalCowbellByteArray, internalCowbellFloatArray);
            AudioDataOperations.ConvertPcm16ByteToFloat(internalAccentByteArray, internalAccentFloatArray);
            AudioDataOperations.ConvertPcm16ByteToFloat(internalHelperByteArray, internalHelperFloatArray);

            _metronomeRenderer.CowbellSamples = internalCowbellFloatArray;
            _metronomeRenderer.AccentSamples = internalAccentFloatArray;
            _metronomeRenderer.HelperSamples = internalHelperFloatArray;
        }

        private void SetupMetronomeRenderer(AudioTrackMetronomeSequence sequence)
        {
            _metronomeRenderer.MetronomeSettings.MeterNumerator = sequence.MeterNumerator;
            _metronomeRenderer.MetronomeSettings.MeterDenominator = sequence.MeterDenominator;
            _metronomeRenderer.MetronomeSettings.Tempo = sequence.Tempo;
            _metronomeRenderer.MetronomeSettings.BeatPattern = sequence.BeatPattern;
            // Applied after all four settings are set, so the renderer's tick length, which the
            // mixing loop reads as CurrentTickSamplesCount, reflects the whole sequence.
            _metronomeRenderer.RefreshRendererState();
        }

        private void SetupMetronomeRendererSemaphored(AudioTrackMetronomeSequence sequence)
        {
            _semaphoreSlim.Wait();

            try
            {
                // Runs under the semaphore so a sequence change from a seek or from a bar boundary
                // cannot resize ticks while a tick is being mixed.
                SetupMetronomeRenderer(sequence);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private void InitializeAudioDecoder()
        {
            if (_audioTrackPath == "audio"
                || (string.IsNullOrEmpty(_audioTrackPath) && _customAudioTrackStream == null))
                return;

            IAudioDecoder audioDecoder = null;

            // A custom stream is always decoded as MP3; file paths choose a decoder by extension,
            // upper-cased so ".mp3" and ".MP3" both match.
            if (_customAudioTrackStream != null)
            {
                audioDecoder = new Mp3AudioDecoder(_customAudioTrackStream);
            }
            else
            {
                var extension = Path.GetExtension(_audioTrackPath).ToUpperInvariant();
                // The path is taken as relative to the user's documents folder; Path.Combine
                // returns a rooted path unchanged.
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _audioTrackPath);

                switch (extension)
                {
                    case ".MP3":
                        audioDecoder = new Mp3AudioDecoder(filePath);
                        break;
                    case ".WAV":
                        audioDecoder = new WavPcm16BitAudioDecoder(filePath);
                        break;
                    case ".FLOAT":
                    case ".LOOP":
                        audioDecoder = new FloatAudioDecoder(filePath);
                        break;
                    default:
                        // A path with no extension gives an empty extension and also ends up here.
                        throw new ArgumentException($"Extension {extension} for multilayered audio track is not supported.");
                }
            }

            _audioDecoder = audioDecoder;
        }

        private void SetSoundStreamManagerCurrentPlaybackSpeed()
        {
            if (_soundStreamManager != null)
            {
                _soundStreamManager.PlaybackSpeed = _playbackSpeed;
            }
        }

        private void SetPlayerCurrentBarNumber(int targetBarNumber)
        {
            // Requires the decoder from InitializeAudioDecoder, since FrameSize is read below; a
            // bar past the last bar matches nothing and leaves all state unchanged.
            if (_audioTrackMetronomeSequences == null || !_audioTrackMetronomeSequences.Any() || targetBarNumber <= 0)
                return;

            long currentTickAudioFrameIndex = 0;
            var currentCountableBar = targetBarNumber;

            foreach (var sequence in _audioTrackMetronomeSequences)
            {
                int remainingLoopCount = sequence.LoopCount;
                // Per-tick sample count multiplied by beats per bar gives one bar's length, which
                // is added to the running offset for each bar skipped.
                var tickLengthInSamples = AudioDataOperations.CalculateMetronomeTickSamplesCount(
                    _metronomeRenderer.TargetPlayerFrameRate,
                    _audioDecoder.FrameSize,
                    _metronomeRenderer.TargetPlayerChannels,
                    sequence.Tempo,
                    sequence.MeterDenominator) * sequence.MeterNumerator;

                for (int i = 0; i < sequence.LoopCount; i++)
                {
                    // Counts bars down from the target; at zero this bar is the target. With loop
                    // counts 2 and 3 and a target of 4, the first sequence uses two bars, the
                    // second sequence matches on its second bar, and remainingLoopCount is 2,
                    // counting the current bar and one more.
                    currentCountableBar--;

                    if (currentCountableBar == 0)
                    {
                        SetupMetronomeRendererSemaphored(sequence);
                        // Resetting the tick makes the renderer start on the first beat of the
                        // target bar.
                        _metronomeRenderer.CurrentMetronomeTick = 0;
                        // The settings' frame offset moves the track position back, so the result
                        // can be negative; the float decoder turns a negative position into
                        // leading silence.
                        SeekDecoderSemaphored(currentTickAudioFrameIndex - (_audioTrackMetronomeSettings.AudioTrackFramesOffset * _audioDecoder.FrameSize * _metronomeRenderer.TargetPlayerChannels));

                        _currentMetronomeBar = targetBarNumber;
                        _currentSequenceRemainingLoops = remainingLoopCount;
                        _currentSequenceIndex = _audioTrackMetronomeSequences.IndexOf(sequence);
                        // Tells the mixing loop to skip counting the next written tick, since the
                        // counters above already describe the target bar.
                        _hasFinishedFastForward = true;

                        return;
                    }
                    else
                    {
                        remainingLoopCount--;
                        currentTickAudioFrameIndex += tickLengthInSamples;
                    }
                }
            }
        }

        private void SeekDecoderSemaphored(long targetAudioTrackSample)
        {
            _semaphoreSlim.Wait();

            try
            {
                _audioDecoder.Seek(targetAudioTrackSample);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public void Play()
        {
            // With the path "audio" nothing plays; listeners are told the track ended at once.
            if (_audioTrackPath == "audio")
            {
                OnCurrentTrackEnded?.Invoke(this, null);
                return;
            }

            if (_isPlaying)
                return;

            // Every Play first seeks to the stored bar, so playback resumes at the start of that
            // bar rather than in the middle of it.
            SetPlayerCurrentBarNumber(_currentMetronomeBar);
            // Count-in bars are played only when playback starts from bar 1.
            if (_currentMetronomeBar == 1) _remainingCountInBars = _audioTrackMetronomeSettings.CountInBars;
            else _remainingCountInBars = 0;

            _isPlaying = true;
            _soundStreamManager.Play();

            lock (_locker)
            {
                // Captured in the closure so the loop and its fault handler can tell whether a
                // newer Play has replaced them.
                var generation = ++_playbackGeneration;
                _audioMixingThread = new Thread(() =>
                {
                    // The task is not awaited, so the thread ends at the first await while the
                    // loop continues on pool threads; a failure in the loop stops playback.
                    InvokeDecodersAndMetronomeRenderer(generation).ContinueWith(t =>
                    {
                        // A faulted older loop does not stop playback started by a newer Play.
                        if (generation == _playbackGeneration)
                            Stop();
                    }, TaskContinuationOptions.OnlyOnFaulted);
                });

                _audioMixingThread.Priority = ThreadPriority.Highest;
                // As a background thread it does not keep the process alive.
                _audioMixingThread.IsBackground = true;
                _audioMixingThread.Start();
            }
        }

        /// <summary>
        /// Per tick, this reads a tick-sized block of the track, mixes it with the rendered tick,
        /// writes it out, and after each full bar advances the bar and sequence counters, looping
        /// or stopping at the end. A later Play starts a new generation, which ends this loop.
        /// </summary>
        private async Task InvokeDecodersAndMetronomeRenderer(int generation)
        {
            // Both buffers hold one tick of interleaved samples and are reallocated below when a
            // sequence change alters the tick length.
            float[] currentAudioDecodingBuffer = new float[_metronomeRenderer.CurrentTickSamplesCount];
            float[] mixedFloatBuffer = new float[_metronomeRenderer.CurrentTickSamplesCount];
            int currentTick = 0;

            float metronomeTickEvenSamplesMultiplier = 1f;
            float metronomeTickOddSamplesMultiplier = 1f;
            float audioEvenSamplesMultiplier = 1f;
            float audioOddSamplesMultiplier = 1f;
            (float Even, float Odd) samplesMultipliers;

            // Count-in runs first and uses the renderer alone, so the track does not advance until
            // the count-in ends.
            await HandleCountInBars(generation);

            while (_isPlaying && generation == _playbackGeneration)
            {
                if (currentAudioDecodingBuffer.Length != _metronomeRenderer.CurrentTickSamplesCount
                    || mixedFloatBuffer.Length != _metronomeRenderer.CurrentTickSamplesCount)
                {
                    _semaphoreSlim.Wait();

                    try
                    {
                        currentAudioDecodingBuffer = new float[_metronomeRenderer.CurrentTickSamplesCount];
                        mixedFloatBuffer = new float[_metronomeRenderer.CurrentTickSamplesCount];
                    }
                    finally
                    {
                        _semaphoreSlim.Release();
                    }
                }

                // Read before rendering, because rendering moves the tick forward and WriteAsync
                // needs the index of the tick in this buffer.
                currentTick = _metronomeRenderer.CurrentMetronomeTick;

                _semaphoreSlim.Wait();

                try
                {
                    // Halving each volume keeps the sum of two full-volume sources within range: a
                    // volume of 100 gives 0.5 and 80 gives 0.4 per channel.
                    samplesMultipliers = CalculateSampleMultipliers(_audioTrackMetronomeSettings.MetronomeSoundBalance, _audioTrackMetronomeSettings.MetronomeVolume * 0.5f);
                    metronomeTickEvenSamplesMultiplier = samplesMultipliers.Even;
                    metronomeTickOddSamplesMultiplier = samplesMultipliers.Odd;

                    samplesMultipliers = CalculateSampleMultipliers(_audioTrackMetronomeSettings.AudioTrackBalance, _audioTrackMetronomeSettings.AudioTrackVolume * 0.5f);
                    audioEvenSamplesMultiplier = samplesMultipliers.Even;
                    audioOddSamplesMultiplier = samplesMultipliers.Odd;

                    // The decoder fills the whole buffer, with silence where there is no track
                    // data, so the sum below always covers the full tick.
                    _audioDecoder.ReadSamples(currentAudioDecodingBuffer, 0, currentAudioDecodingBuffer.Length);
                    // Even indices take the left multiplier and odd indices the right one,
                    // matching interleaved stereo and the Left and Right cases in
                    // CalculateSampleMultipliers.
                    AudioDataOperations.SumBuffers(
                        _metronomeRenderer.RenderNextTick(),
                        currentAudioDecodingBuffer, // float buffer
                        mixedFloatBuffer, // float buffer
                        (metronomeTickSample, i) => i % 2 != 0 ? metronomeTickSample * metronomeTickOddSamplesMultiplier : metronomeTickSample * metronomeTickEvenSamplesMultiplier,
                        (audioSample, i) => i % 2 != 0 ? audioSample * audioOddSamplesMultiplier : audioSample * audioEvenSamplesMultiplier
                    );
                }
                finally
                {
                    _semaphoreSlim.Release();
                }

                // The frame count is samples divided by samples per frame times channels, so 44100
                // interleaved samples give 22050 stereo frames.
                await _soundStreamManager
                    .WriteAsync(mixedFloatBuffer, _metronomeRenderer.CurrentTickSamplesCount / (_metronomeRenderer.TargetPlayerSamplesPerFrameChannel * _metronomeRenderer.TargetPlayerChannels), currentTick)
                    .ConfigureAwait(false);

                // A newer Play started during the write, so this loop stops before it can change
                // the shared counters.
                if (generation != _playbackGeneration)
                    return;

                if (!_hasFinishedFastForward)
                {
                    // A tick index of 0 after rendering means the renderer has wrapped past the
                    // last beat, so a whole bar has just been written.
                    if (_isPlaying && _metronomeRenderer.CurrentMetronomeTick == 0)
                    {
                        _currentMetronomeBar++;
                        _currentSequenceRemainingLoops--;

                        if (_currentSequenceRemainingLoops == 0)
                        {
                            _currentSequenceIndex++;

                            if (_currentSequenceIndex >= _audioTrackMetronomeSequences.Count)
                            {
                                if (_audioTrackMetronomeSettings.IsLooped)
                                {
                                    // The seek sets the fast-forward flag, which is cleared next
                                    // so that the first bar after the jump is counted when it
                                    // ends; continue skips the second bar event below.
                                    SetPlayerCurrentBarNumber(1);
                                    _hasFinishedFastForward = false;
                                    OnBarLooped?.Invoke(this, null);
                                    continue;
                                }
                                else
                                {
                                    Stop();
                                    // Stop reopens the decoder, and these resets let the next Play
                                    // start again from bar 1.
                                    _currentMetronomeBar = 1;
                                    _currentSequenceIndex = 0;
                                    OnCurrentTrackEnded?.Invoke(this, null);
                                    return;
                                }
                            }

                            var nextSequence = _audioTrackMetronomeSequences[_currentSequenceIndex];
                            // The new sequence's meter and tempo are applied at the bar boundary,
                            // so its first bar begins with the next tick.
                            _currentSequenceRemainingLoops = nextSequence.LoopCount;

                            SetupMetronomeRendererSemaphored(nextSequence);
                        }

                        OnBarLooped?.Invoke(this, null);
                    }
                }
                else
                {
                    // Skips exactly one tick's counting after a seek, then normal counting
                    // resumes.
                    _hasFinishedFastForward = false;
                }
            }
        }

        private async Task HandleCountInBars(int generation)
        {
            if (_remainingCountInBars <= 0)
                return;

            // Sized like the mixing buffer; only the metronome is written here, so no decoder
            // buffer is needed.
            float[] transformedFloatBuffer = new float[_metronomeRenderer.CurrentTickSamplesCount];
            int currentTick = 0;

            float metronomeTickEvenSamplesMultiplier = 1f;
            float metronomeTickOddSamplesMultiplier = 1f;
            (float Even, float Odd) samplesMultipliers;

            while (_isPlaying && generation == _playbackGeneration && _remainingCountInBars > 0)
            {
                if (transformedFloatBuffer.Length != _metronomeRenderer.CurrentTickSamplesCount)
                {
                    _semaphoreSlim.Wait();

                    try
                    {
                        transformedFloatBuffer = new float[_metronomeRenderer.CurrentTickSamplesCount];
                    }
                    finally
                    {
                        _semaphoreSlim.Release();
                    }
                }

                currentTick = _metronomeRenderer.CurrentMetronomeTick;

                _semaphoreSlim.Wait();

                try
                {
                    samplesMultipliers = CalculateSampleMultipliers(_audioTrackMetronomeSettings.MetronomeSoundBalance, _audioTrackMetronomeSettings.MetronomeVolume * 0.5f);
                    metronomeTickEvenSamplesMultiplier = samplesMultipliers.Even;
                    metronomeTickOddSamplesMultiplier = samplesMultipliers.Odd;

                    AudioDataOperations.TransformBuffer(
                        _metronomeRenderer.RenderNextTick(),
                        transformedFloatBuffer, // float buffer
                        (metronomeTickSample, i) => i % 2 != 0 ? metronomeTickSample * metronomeTickOddSamplesMultiplier : metronomeTickSample * metronomeTickEvenSamplesMultiplier
                    );
                }
                finally
                {
                    _semaphoreSlim.Release();
                }

                await _soundStreamManager
                    .WriteAsync(transformedFloatBuffer, _metronomeRenderer.CurrentTickSamplesCount / (_metronomeRenderer.TargetPlayerSamplesPerFrameChannel * _metronomeRenderer.TargetPlayerChannels), currentTick)
                    .ConfigureAwait(false);

                // Each time the tick wraps to 0 one count-in bar is used up; because whole bars
                // are played, the main loop then starts on the first beat.
                if (_isPlaying && generation == _playbackGeneration && _metronomeRenderer.CurrentMetronomeTick == 0)
                {
                    _remainingCountInBars--;
                    OnBarLooped?.Invoke(this, null);
                }
            }
        }

        private (float Even, float Odd) CalculateSampleMultipliers(MetronomeSoundBalance soundBalance, float volume)
        {
            switch (soundBalance)
            {
                case MetronomeSoundBalance.Center:
                    // Center, and any value not matched here, puts the same gain on both channels;
                    // for volume 25 that is 0.25.
                    return (volume / 100f, volume / 100f);
                case MetronomeSoundBalance.Left:
                    return (volume / 100f, 0);
                case MetronomeSoundBalance.Right:
                    return (0, volume / 100f);
                default:
                    return (volume / 100f, volume / 100f);
            }
        }

        public void Stop()
        {
            _isPlaying = false;
            _soundStreamManager.Stop();
            // The manager is disposed and its engine created again a few lines down, so a later
            // Play can write to it without another InitializePlayback.
            _soundStreamManager.Dispose();
            _audioMixingThread = null;
            MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", -1); // Set shared sound beats diodes to deactive
            _soundStreamManager.InitializeRenderingEngine(SoundStreamPcmMode.PcmFloat);
            _semaphoreSlim.Wait();

            try
            {
                _audioDecoder?.Dispose();
                // Disposing and reopening the decoder under the semaphore means no mix step reads
                // it while it is replaced, and the next Play seeks from a fresh decoder.
                InitializeAudioDecoder();
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private void SoundStreamManager_OnTickPlayed(object sender, int tickPlayed)
        {
            // Forwards each tick the manager reports as played so listeners can light the matching
            // beat diode.
            MessagingCenter.Send<IMetronomeDiodeLighter, int>(this, "MetronomeDiodeLit", tickPlayed);
        }

        public void Dispose()
        {
            // Clearing the flag makes a running loop end at its next check.
            _isPlaying = false;

            if (_soundStreamManager != null)
            {
                // Removes the handler that InitializePlayback added, so the manager no longer
                // calls into this player.
                _soundStreamManager.OnTickPlayed -= SoundStreamManager_OnTickPlayed;
            }

            _soundStreamManager?.Dispose();
            _metronomeRenderer?.Dispose();
            _audioDecoder?.Dispose();
        }
    }
}
