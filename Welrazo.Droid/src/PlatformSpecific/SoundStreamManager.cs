/*
 * Streams metronome PCM audio to an Android AudioTrack and raises OnTickPlayed as playback reaches
 * each tick. InitializeRenderingEngine must run first: it creates a stereo 44.1 kHz track in
 * 16-bit or float format, applies volume, balance and speed, and resets the tick state. The tick
 * overloads of Write and WriteAsync queue a (delay in samples, tick number) pair before writing.
 * Play starts a polling loop that takes one pair each time the playback head reaches _nextTick and
 * moves _nextTick forward by that delay. Stop ends the loop, and Dispose also releases the track.
 */
using Android.Media;
using Android.OS;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.SoundStreamManager))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class SoundStreamManager : ISoundStreamManager, IDisposable
    {
        private const int SoundsSampleRate = 44100;
        private const int FramerateRefreshDelay = 10; //[ms]
        private AudioTrack _audioTrack;
        private long _bytesWritten;
        private double _playbackSpeed;
        /// <summary>
        /// This flag is volatile because the polling loop reads it on a thread-pool thread while
        /// Play, Stop and Dispose set it from the caller's thread.
        /// </summary>
        private volatile bool _isOnBeatPlayedThreadWorking;
        private volatile int _nextTick;
        private int _onBeatLoopId;
        /// <summary>
        /// This holds the pair most recently taken from _tickDelays by the polling loop.
        /// </summary>
        private (int tickDelaySamples, int currentMetronomeTick) _tickDelaySamplesTickNumber;
        private ConcurrentQueue<(int tickDelaySamples, int currentMetronomeTick)> _tickDelays;

        public event EventHandler<int> OnTickPlayed;
        public MetronomeSoundBalance SoundBalance { get; set; }
        public int SoundVolumePercent { get; set; }
        public double PlaybackSpeed
        {
            get => _playbackSpeed;
            set
            {
                _playbackSpeed = value;
                SetCurrentPlaybackSpeed();
            }
        }
        /// <summary>
        /// 176400 is 44100 samples × 2 channels × 2 bytes, the 16-bit rate, and it stays the same
        /// in float mode.
        /// </summary>
        public int PlayerByteRate => 176400;
        public int PlayerSampleRate => SoundsSampleRate;
        /// <summary>
        /// The count grows by array length, so float writes add the number of samples, not bytes.
        /// </summary>
        public long BytesWritten => _bytesWritten;

        public SoundStreamManager()            
        {
            // Defaults
            SoundBalance = MetronomeSoundBalance.Center;
            SoundVolumePercent = 100;
            _playbackSpeed = 1.0;
        }


        public void InitializeRenderingEngine(SoundStreamPcmMode pcmMode)
        {
            _isOnBeatPlayedThreadWorking = false;
            float maximumVolume = AudioTrack.MaxVolume;
            // The percent is scaled to the track's maximum; for example, 50% of a maximum of 1.0
            // gives 0.5.
            float volumeInMetronomeWay = SoundVolumePercent * maximumVolume / 100;
            _bytesWritten = 0;
            // Any earlier track is released so the engine can be initialized again.
            _audioTrack?.Release();
            _audioTrack?.Dispose();

            // Prepare AudioTrack
            if (pcmMode == SoundStreamPcmMode.Pcm16bit)
            {
                _audioTrack = new AudioTrack(Stream.Music, SoundsSampleRate, ChannelOut.Stereo, Encoding.Pcm16bit, SoundsSampleRate, AudioTrackMode.Stream);
            }
            else
            {
                // The buffer size argument is in bytes: 44100 for 16-bit, and twice that for
                // float.
                _audioTrack = new AudioTrack(Stream.Music, SoundsSampleRate, ChannelOut.Stereo, Encoding.PcmFloat, (2 * SoundsSampleRate), AudioTrackMode.Stream);
            }

            // Set volume balance
            switch (SoundBalance) 
            {
                case MetronomeSoundBalance.Center: _audioTrack.SetStereoVolume(volumeInMetronomeWay, volumeInMetronomeWay); break;    
                case MetronomeSoundBalance.Left: _audioTrack.SetStereoVolume(volumeInMetronomeWay, 0.0f); break;      
                case MetronomeSoundBalance.Right: _audioTrack.SetStereoVolume(0.0f, volumeInMetronomeWay); break;     
                // Any other balance value plays at full volume and ignores SoundVolumePercent.
                default: _audioTrack.SetStereoVolume(maximumVolume, maximumVolume); break;       
            }

            // Set playback speed
            SetCurrentPlaybackSpeed();

            // Initialize additional info for interactive track callbacks
            _nextTick = 0;
            _tickDelaySamplesTickNumber = (0, 0);
            _tickDelays = new ConcurrentQueue<(int, int)>();
        }
        
        private void SetCurrentPlaybackSpeed()
        {
            float changedPlaybackSpeed = Convert.ToSingle(_playbackSpeed);
            // PlaybackParams needs API 23; on older versions, and before a track exists, speed
            // changes do nothing. InitializeRenderingEngine applies the stored speed again.
            if (IsAudioTrackInitialized() && (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
            {
                PlaybackParams audioTrackPlaybackParams = _audioTrack.PlaybackParams;
                audioTrackPlaybackParams.SetSpeed(changedPlaybackSpeed);
                _audioTrack.PlaybackParams = audioTrackPlaybackParams;
            }
        }

        private async void PropagateOnBeatPlayedThread()
        {
            // Each loop keeps its own number and exits once a newer Play has started a loop with a
            // higher number.
            int loopId = Interlocked.Increment(ref _onBeatLoopId);
            while (_isOnBeatPlayedThreadWorking && loopId == Volatile.Read(ref _onBeatLoopId))
            {
                try
                {
                    // Replaces native OnMarkerReached feature, responsible for taking care of emitting OnTickPlayed event.
                    // Sadly this native feature not works correctly for ShortWrite mode so we put it aside and use own delays queue.
                    // Pool rate should be precise enought for track changing scenario.
                    if (IsAudioTrackInitialized() && _audioTrack.PlaybackHeadPosition >= _nextTick)
                    {
                        // An empty queue yields (0, 0), so no event fires, _nextTick stays the
                        // same, and the next poll tries again. With two queued delays of 22050,
                        // the first tick fires at head 0 and the second once the head reaches
                        // 22050.
                        _tickDelays.TryDequeue(out _tickDelaySamplesTickNumber);
                        if (_tickDelaySamplesTickNumber.tickDelaySamples > 0)
                        {
                            OnTickPlayed?.Invoke(this, _tickDelaySamplesTickNumber.currentMetronomeTick);
                        }
                        _nextTick += _tickDelaySamplesTickNumber.tickDelaySamples;
                    }

                    // A 10 ms poll means events can lag the head by about 441 samples at 44.1 kHz.
                    await Task.Delay(FramerateRefreshDelay);
                }
                catch (Exception ex)
                {
                    // A failing poll is logged and the loop keeps running.
                    await ex.LogException($"{nameof(AudioTrack)}{nameof(AudioTrack.PlaybackHeadPosition)}").ConfigureAwait(false);
                }
            }
        }

        public void Play()
        {
            if (IsAudioTrackInitialized())
            {
                _audioTrack.Play();
                _isOnBeatPlayedThreadWorking = true;
                // Each Play starts a new polling loop; an earlier loop ends once a newer one
                // has started.
                Task.Run(() => PropagateOnBeatPlayedThread());
            }
        }

        public void Stop()
        {
            if (IsAudioTrackInitialized())
            {
                _audioTrack.Stop();
            }

            // The loop flag is cleared even when no track is initialized.
            _isOnBeatPlayedThreadWorking = false;
        }

        public void Write(byte[] samples)
        {
            if (samples != null && IsAudioTrackInitialized())
            {
                _audioTrack.Write(samples, 0, samples.Length);
                _bytesWritten += samples.Length;
            }
        }

        public void Write(float[] samples)
        {
            if (samples != null && IsAudioTrackInitialized()) 
            {
                // Blocking mode returns only after all samples have been queued to the track.
                _audioTrack.Write(samples, 0, samples.Length, WriteMode.Blocking);
                _bytesWritten += samples.Length;
            }
        }

        public void Write(byte[] samples, int tickDelaySamples, int currentMetronomeTick)
        {
            // The pair is queued before the audio is written; the null check covers calls made
            // before initialization or after Dispose.
            _tickDelays?.Enqueue((tickDelaySamples, currentMetronomeTick));
            Write(samples);
        }

        public void Write(float[] samples, int tickDelaySamples, int currentMetronomeTick)
        {
            _tickDelays?.Enqueue((tickDelaySamples, currentMetronomeTick));
            Write(samples);
        }

        public async Task WriteAsync(byte[] samples)
        {
            if (samples != null && IsAudioTrackInitialized())
            {
                await _audioTrack.WriteAsync(samples, 0, samples.Length);
                _bytesWritten += samples.Length;
            }
        }

        public async Task WriteAsync(float[] samples)
        {
            if (samples != null &&  IsAudioTrackInitialized())
            {
                await _audioTrack.WriteAsync(samples, 0, samples.Length, WriteMode.Blocking);
                _bytesWritten += samples.Length;
            }
        }

        public async Task WriteAsync(byte[] samples, int tickDelaySamples, int currentMetronomeTick)
        {    
            _tickDelays?.Enqueue((tickDelaySamples, currentMetronomeTick));
            await WriteAsync(samples);
        }

        public async Task WriteAsync(float[] samples, int tickDelaySamples, int currentMetronomeTick)
        {
            _tickDelays?.Enqueue((tickDelaySamples, currentMetronomeTick));
            await WriteAsync(samples);
        }

        private bool IsAudioTrackInitialized()
        {
            // A track whose construction failed is not Initialized, so every operation skips it.
            return (_audioTrack != null && _audioTrack.State == AudioTrackState.Initialized);
        }

        public void Dispose()
        {
            _isOnBeatPlayedThreadWorking = false;
            Stop();
            _audioTrack?.Release();
            _audioTrack?.Dispose();
            _audioTrack = null;
            // ConcurrentQueue has no Clear on netstandard2.0, so the queue is drained instead.
            while (_tickDelays != null && _tickDelays.TryDequeue(out _))
            {
            }
            _tickDelays = null;
            // The last pair is cleared so a later initialization starts from (0, 0).
            _tickDelaySamplesTickNumber = (0, 0);
        }
    }
}
