// Stand-in for the Android host: the Android.Media types the Android parts call. The recorder
// writes silence as long as the recording (a WAV) at its output; the extractor reads WAV headers; an AudioTrack's
// output goes to a WAV file in the data folder; SoundPool and MediaPlayer play nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Hardware;
using Android.Runtime;
using Android.Views;

namespace Android.Media
{
    public enum CamcorderQuality
    {
        High = 1,
        HighSpeed480p = 2002,
        HighSpeed720p = 2003,
        HighSpeed1080p = 2004,
        HighSpeed2160p = 2005,
        Q480p = 4,
        Q720p = 5,
        Q1080p = 6,
        Q2160p = 8
    }

    public enum AudioEncoder
    {
        Aac = 3
    }

    public enum AudioSource
    {
        Camcorder = 5,
        Unprocessed = 9
    }

    public enum VideoSource
    {
        Camera = 1
    }

    public enum OutputFormat
    {
        AacAdts = 6,
        Mpeg4 = 2
    }

    public enum GetDevicesTargets
    {
        Inputs = 1,
        Outputs = 2
    }

    public enum AudioDeviceType
    {
        WiredHeadset = 3,
        WiredHeadphones = 4,
        BluetoothSco = 7,
        UsbDevice = 11,
        UsbAccessory = 12,
        BuiltinMic = 15,
        UsbHeadset = 22
    }

    /// <summary>
    /// The back camera records 480p, 720p and 1080p at 30 fps, with no high-speed profiles.
    /// </summary>
    public class CamcorderProfile : Java.Lang.Object
    {
        private static readonly Dictionary<CamcorderQuality, (int Width, int Height)> Sizes = new Dictionary<CamcorderQuality, (int, int)>
        {
            { CamcorderQuality.High, (1920, 1080) },
            { CamcorderQuality.Q480p, (640, 480) },
            { CamcorderQuality.Q720p, (1280, 720) },
            { CamcorderQuality.Q1080p, (1920, 1080) }
        };

        public int VideoFrameWidth { get; set; }

        public int VideoFrameHeight { get; set; }

        public int VideoFrameRate { get; set; } = 30;

        public AudioEncoder AudioCodec { get; set; } = AudioEncoder.Aac;

        public int AudioChannels { get; set; } = 2;

        public int AudioBitRate { get; set; } = 128000;

        public int AudioSampleRate { get; set; } = 48000;

        public static bool HasProfile(int cameraId, CamcorderQuality quality)
        {
            return cameraId >= 0 && cameraId < Camera.NumberOfCameras && Sizes.ContainsKey(quality);
        }

        public static CamcorderProfile Get(CamcorderQuality quality)
        {
            var size = Sizes[quality];
            return new CamcorderProfile { VideoFrameWidth = size.Width, VideoFrameHeight = size.Height };
        }
    }

    /// <summary>
    /// Writes, in place of what it records, silence as long as the recording (a WAV file under
    /// the name it was given), so players can measure it.
    /// </summary>
    public class MediaRecorder : Java.Lang.Object
    {
        private const int SampleRate = 8000;
        private readonly Stopwatch _recordingTime = new Stopwatch();
        private string _outputPath;

        public void SetCamera(Camera camera)
        {
        }

        public void SetAudioSource(AudioSource audioSource)
        {
        }

        public void SetVideoSource(VideoSource videoSource)
        {
        }

        public bool SetPreferredDevice(AudioDeviceInfo deviceInfo)
        {
            return true;
        }

        public void SetProfile(CamcorderProfile profile)
        {
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
        }

        public void SetAudioChannels(int numChannels)
        {
        }

        public void SetAudioEncodingBitRate(int bitRate)
        {
        }

        public void SetAudioSamplingRate(int samplingRate)
        {
        }

        public void SetOrientationHint(int degrees)
        {
        }

        public void SetPreviewDisplay(Surface surface)
        {
        }

        public void SetOutputFile(Java.IO.FileDescriptor fileDescriptor)
        {
            _outputPath = fileDescriptor.FilePath;
        }

        public void Prepare()
        {
            if (_outputPath == null)
            {
                throw new InvalidOperationException("No output file set.");
            }
        }

        public void Start()
        {
            // No recorder state is checked: Start works without Prepare here, where Android throws
            // IllegalStateException. After Reset the path is null, so this write throws instead.
            File.WriteAllBytes(_outputPath, new byte[0]);
            _recordingTime.Restart();
        }

        public void Stop()
        {
            SilentWav.Write(_outputPath, SampleRate, (int)_recordingTime.ElapsedMilliseconds);
        }

        public void Reset()
        {
            _outputPath = null;
        }

        public void Release()
        {
        }
    }

    public class AudioDeviceInfo : Java.Lang.Object
    {
        internal AudioDeviceInfo(int id, AudioDeviceType type)
        {
            Id = id;
            Type = type;
        }

        public int Id { get; }

        public AudioDeviceType Type { get; }
    }

    /// <summary>
    /// The phone's own microphone is its only input.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        public AudioDeviceInfo[] GetDevices(GetDevicesTargets flags)
        {
            // A request for outputs alone returns no devices here, whereas Android lists the
            // device's audio outputs for that flag.
            return flags.HasFlag(GetDevicesTargets.Inputs)
                ? new[] { new AudioDeviceInfo(1, AudioDeviceType.BuiltinMic) }
                : new AudioDeviceInfo[0];
        }
    }

    public class MediaScannerConnection : Java.Lang.Object
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            // Nothing is scanned: the callback runs at once, on the calling thread, once per path.
            // Android calls it later, from the scanner's own thread, after each file is scanned.
            foreach (var path in paths)
            {
                callback?.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            }
        }

        public interface IOnScanCompletedListener : IJavaObject
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }
    }

    /// <summary>
    /// Reads the format of a WAV file from its "fmt " chunk.
    /// </summary>
    public class MediaExtractor : Java.Lang.Object
    {
        private MediaFormat _format;

        public Task SetDataSourceAsync(string path)
        {
            // The file is read synchronously, so a missing or non-WAV file throws from this call
            // itself rather than faulting the returned task. Only the WAV container is understood
            // here, unlike Android's extractor.
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.ReadBytes(12);
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var id = new string(reader.ReadChars(4));
                    var size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        reader.ReadInt16();
                        var channels = reader.ReadInt16();
                        var sampleRate = reader.ReadInt32();
                        reader.ReadBytes(6);
                        var bits = reader.ReadInt16();
                        _format = new MediaFormat();
                        _format.SetInteger("sample-rate", sampleRate);
                        _format.SetInteger("channel-count", channels);
                        _format.SetInteger("pcm-encoding", bits == 8 ? 3 : bits == 16 ? 2 : 4);
                        return Task.CompletedTask;
                    }
                    reader.BaseStream.Seek(size, SeekOrigin.Current);
                }
            }
            throw new IOException("Not a WAV file: " + path);
        }

        public MediaFormat GetTrackFormat(int index)
        {
            if (index != 0 || _format == null)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return _format;
        }
    }

    public class MediaFormat : Java.Lang.Object
    {
        private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();

        public int GetInteger(string name)
        {
            // A key that was never set throws KeyNotFoundException here, whereas Android's
            // MediaFormat throws NullPointerException.
            return _integers[name];
        }

        public void SetInteger(string name, int value)
        {
            _integers[name] = value;
        }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    public enum ChannelOut
    {
        Mono = 4,
        Stereo = 12
    }

    public enum Encoding
    {
        Pcm16bit = 2,
        PcmFloat = 4
    }

    public enum AudioTrackMode
    {
        Static = 0,
        Stream = 1
    }

    public enum AudioTrackState
    {
        Uninitialized = 0,
        Initialized = 1
    }

    public enum WriteMode
    {
        Blocking = 0,
        NonBlocking = 1
    }

    public class PlaybackParams : Java.Lang.Object
    {
        public float Speed { get; private set; } = 1f;

        public PlaybackParams SetSpeed(float speed)
        {
            Speed = speed;
            return this;
        }
    }

    /// <summary>
    /// The device's output: the PCM written is appended to a WAV file in the data folder's audio
    /// dir (listed in Host.AudioTrackFiles), in the sample rate, channels and encoding the
    /// constructor names (16-bit PCM, or 32-bit float), each channel scaled by the stereo volume
    /// set. Once playing, the head moves at the sample rate (times the speed) and a write waits
    /// while more than the buffer is ahead of it, as a device's output would.
    /// </summary>
    public class AudioTrack : Java.Lang.Object
    {
        private static int _trackCount;

        private readonly int _sampleRate;
        private readonly int _channels;
        private readonly int _bytesPerSample;
        private readonly int _bufferFrames;
        private readonly Stopwatch _playingTime = new Stopwatch();
        private readonly object _lock = new object();
        private FileStream _file;
        private long _framesWritten;
        private long _headAtPlayStart;
        private float _leftVolume = 1f;
        private float _rightVolume = 1f;
        private PlaybackParams _playbackParams = new PlaybackParams();

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            _sampleRate = sampleRateInHz;
            _channels = channelConfig == ChannelOut.Stereo ? 2 : 1;
            _bytesPerSample = audioFormat == Encoding.PcmFloat ? 4 : 2;
            _bufferFrames = Math.Max(1, bufferSizeInBytes / (_channels * _bytesPerSample));
            var path = Host.GetDataPath("audio", "audiotrack-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Interlocked.Increment(ref _trackCount) + ".wav");
            _file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            WriteHeader(audioFormat == Encoding.PcmFloat ? (short)3 : (short)1);
            lock (Host.AudioTrackFiles)
            {
                Host.AudioTrackFiles.Add(path);
            }
        }

        public static float MaxVolume => 1f;

        public AudioTrackState State => _file != null ? AudioTrackState.Initialized : AudioTrackState.Uninitialized;

        public PlaybackParams PlaybackParams
        {
            get => _playbackParams;
            set
            {
                lock (_lock)
                {
                    var head = HeadPosition();
                    _playbackParams = value;
                    _headAtPlayStart = head;
                    if (_playingTime.IsRunning)
                    {
                        _playingTime.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Frames played since the start.
        /// </summary>
        public int PlaybackHeadPosition
        {
            get
            {
                lock (_lock)
                {
                    return (int)HeadPosition();
                }
            }
        }

        public void SetStereoVolume(float leftGain, float rightGain)
        {
            _leftVolume = Math.Max(0f, Math.Min(MaxVolume, leftGain));
            _rightVolume = Math.Max(0f, Math.Min(MaxVolume, rightGain));
        }

        public void Play()
        {
            lock (_lock)
            {
                _playingTime.Start();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                // The head keeps its place here, so a later Play continues from it. Android resets
                // the playback head position to zero on stop.
                _headAtPlayStart = HeadPosition();
                _playingTime.Reset();
            }
        }

        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            var scaled = new byte[sizeInBytes];
            for (var i = 0; i + 1 < sizeInBytes; i += 2)
            {
                var sample = (short)(audioData[offsetInBytes + i] | (audioData[offsetInBytes + i + 1] << 8));
                var value = (int)Math.Round(sample * VolumeOf(i / 2));
                value = Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                scaled[i] = (byte)value;
                scaled[i + 1] = (byte)(value >> 8);
            }
            Append(scaled);
            // After Release the data is dropped but the full size is still reported. Android's
            // write returns an error code for a released track.
            return sizeInBytes;
        }

        public int Write(float[] audioData, int offsetInFloats, int sizeInFloats, WriteMode writeMode)
        {
            // writeMode is ignored: a NonBlocking write still waits on the buffer while playing,
            // whereas Android's non-blocking write returns at once with the amount that fit.
            var scaled = new byte[sizeInFloats * 4];
            for (var i = 0; i < sizeInFloats; i++)
            {
                BitConverter.GetBytes(audioData[offsetInFloats + i] * VolumeOf(i)).CopyTo(scaled, i * 4);
            }
            Append(scaled);
            return sizeInFloats;
        }

        public Task<int> WriteAsync(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            return Task.Run(() => Write(audioData, offsetInBytes, sizeInBytes));
        }

        public Task<int> WriteAsync(float[] audioData, int offsetInFloats, int sizeInFloats, WriteMode writeMode)
        {
            return Task.Run(() => Write(audioData, offsetInFloats, sizeInFloats, writeMode));
        }

        public void Release()
        {
            lock (_lock)
            {
                _file?.Dispose();
                _file = null;
                _playingTime.Reset();
            }
        }

        private float VolumeOf(int sampleIndex)
        {
            return _channels == 2 && sampleIndex % 2 == 1 ? _rightVolume : _leftVolume;
        }

        private long HeadPosition()
        {
            var played = (long)(_playingTime.Elapsed.TotalSeconds * _sampleRate * _playbackParams.Speed);
            return Math.Min(_framesWritten, _headAtPlayStart + played);
        }

        /// <summary>
        /// Appends the samples and rewrites the header's sizes, so the file is whole after every
        /// write; then, while playing, waits until no more than the buffer is ahead of the head.
        /// </summary>
        private void Append(byte[] data)
        {
            lock (_lock)
            {
                if (_file == null)
                {
                    return;
                }
                _file.Seek(0, SeekOrigin.End);
                _file.Write(data, 0, data.Length);
                _framesWritten += data.Length / (_channels * _bytesPerSample);
                var dataLength = (int)(_file.Length - 44);
                _file.Seek(4, SeekOrigin.Begin);
                _file.Write(BitConverter.GetBytes(36 + dataLength), 0, 4);
                _file.Seek(40, SeekOrigin.Begin);
                _file.Write(BitConverter.GetBytes(dataLength), 0, 4);
                _file.Flush();
            }
            while (true)
            {
                lock (_lock)
                {
                    // While not playing, a write never waits here and the whole block is taken.
                    // Android's blocking write into a stream-mode track waits once its buffer is
                    // full until playback drains it.
                    if (!_playingTime.IsRunning || _file == null || _framesWritten - HeadPosition() <= _bufferFrames)
                    {
                        return;
                    }
                }
                Thread.Sleep(2);
            }
        }

        private void WriteHeader(short formatTag)
        {
            var blockAlign = _channels * _bytesPerSample;
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write(formatTag);
                writer.Write((short)_channels);
                writer.Write(_sampleRate);
                writer.Write(_sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)(_bytesPerSample * 8));
                writer.Write("data".ToCharArray());
                writer.Write(0);
                var header = ((MemoryStream)writer.BaseStream).ToArray();
                _file.Write(header, 0, header.Length);
            }
        }
    }

    /// <summary>
    /// Writes 16-bit mono PCM silence of a length, with a 44-byte WAV header.
    /// </summary>
    internal static class SilentWav
    {
        public static void Write(string path, int sampleRate, int milliseconds)
        {
            var dataLength = (int)((long)milliseconds * sampleRate / 1000) * 2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataLength);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                writer.Write(sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }
        }
    }

    /// <summary>
    /// Reads the length of WAV files from their header, and of MP3 files from their frame
    /// headers; other files have no known length.
    /// </summary>
    internal static class AudioFileLength
    {
        private static readonly int[] Mpeg1Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] Mpeg2Bitrates = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        private static readonly int[] Mpeg1SampleRates = { 44100, 48000, 32000 };

        public static int Milliseconds(string path)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (new string(reader.ReadChars(4)) != "RIFF")
                    {
                        return Mp3Milliseconds(File.ReadAllBytes(path));
                    }
                    reader.ReadBytes(8);
                    var byteRate = 0;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        var id = new string(reader.ReadChars(4));
                        var size = reader.ReadInt32();
                        if (id == "fmt ")
                        {
                            reader.ReadBytes(8);
                            byteRate = reader.ReadInt32();
                            reader.BaseStream.Seek(size - 12, SeekOrigin.Current);
                        }
                        else if (id == "data")
                        {
                            return byteRate == 0 ? 0 : (int)(1000L * size / byteRate);
                        }
                        else
                        {
                            reader.BaseStream.Seek(size, SeekOrigin.Current);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            return 0;
        }

        /// <summary>
        /// Walks the MPEG audio Layer III frames (after an ID3v2 tag) and adds up their samples.
        /// </summary>
        private static int Mp3Milliseconds(byte[] data)
        {
            var position = 0;
            if (data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
            {
                position = 10 + ((data[6] & 0x7F) << 21 | (data[7] & 0x7F) << 14 | (data[8] & 0x7F) << 7 | (data[9] & 0x7F));
            }
            double seconds = 0;
            while (position + 4 <= data.Length)
            {
                var version = (data[position + 1] >> 3) & 3;
                var bitrateIndex = data[position + 2] >> 4;
                var sampleRateIndex = (data[position + 2] >> 2) & 3;
                if (data[position] != 0xFF || (data[position + 1] & 0xE6) != 0xE2 || version == 1 || bitrateIndex == 0 || bitrateIndex == 15 || sampleRateIndex == 3)
                {
                    position++;
                    continue;
                }
                var isMpeg1 = version == 3;
                var sampleRate = Mpeg1SampleRates[sampleRateIndex] / (isMpeg1 ? 1 : version == 2 ? 2 : 4);
                var bitrate = (isMpeg1 ? Mpeg1Bitrates : Mpeg2Bitrates)[bitrateIndex] * 1000;
                var samples = isMpeg1 ? 1152 : 576;
                seconds += (double)samples / sampleRate;
                position += samples / 8 * bitrate / sampleRate + ((data[position + 2] >> 1) & 1);
            }
            return (int)(seconds * 1000);
        }
    }

    /// <summary>
    /// Loads each sound's file to know its length, and plays nothing.
    /// </summary>
    public class SoundPool : Java.Lang.Object
    {
        private readonly Dictionary<int, int> _lengths = new Dictionary<int, int>();

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        public int Load(Context context, int resId, int priority)
        {
            var descriptor = context.Resources.OpenRawResourceFd(resId);
            return Add(AudioFileLength.Milliseconds(descriptor.FileDescriptor.FilePath));
        }

        public int Load(string path, int priority)
        {
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(path);
            }
            return Add(AudioFileLength.Milliseconds(path));
        }

        /// <summary>
        /// A stream id for a loaded sound, 0 for an unknown one.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            lock (_lengths)
            {
                // The stream id is the sound id itself, so repeated plays of one sound share an
                // id, whereas Android returns a new stream id for each play. Loads finish
                // synchronously here rather than via a load-complete callback.
                return _lengths.ContainsKey(soundID) ? soundID : 0;
            }
        }

        public void Release()
        {
            lock (_lengths)
            {
                _lengths.Clear();
            }
        }

        private int Add(int lengthMilliseconds)
        {
            lock (_lengths)
            {
                var soundId = _lengths.Count + 1;
                _lengths[soundId] = lengthMilliseconds;
                return soundId;
            }
        }
    }

    /// <summary>
    /// Reads its source to know the length (WAV files; others have none) and plays nothing: the
    /// position runs with the clock while started, and Completion comes at the end. Prepared
    /// and Completion are raised on the main thread.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly Stopwatch _playingTime = new Stopwatch();
        private string _path;
        private int _positionAtStart;
        private int _playCount;
        private PlaybackParams _playbackParams = new PlaybackParams();

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public event EventHandler<ErrorEventArgs> Error;

        public int Duration { get; private set; }

        public int CurrentPosition
        {
            get
            {
                lock (_playingTime)
                {
                    return (int)Math.Min(Duration, _positionAtStart + _playingTime.ElapsedMilliseconds * _playbackParams.Speed);
                }
            }
        }

        public int VideoWidth => 0;

        public int VideoHeight => 0;

        public PlaybackParams PlaybackParams
        {
            get => _playbackParams;
            set
            {
                lock (_playingTime)
                {
                    _positionAtStart = CurrentPosition;
                    _playbackParams = value;
                    if (!_playingTime.IsRunning)
                    {
                        return;
                    }
                    _playingTime.Restart();
                }
                TimeCompletion();
            }
        }

        public void SetAudioStreamType(Stream streamtype)
        {
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void SetDisplay(Android.Views.ISurfaceHolder sh)
        {
        }

        public void SetDataSource(string path)
        {
            _path = path;
        }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            _path = fd.FilePath;
        }

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            _path = context.ContentResolver.GetFilePath(uri);
        }

        public void PrepareAsync()
        {
            var path = _path;
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (path != _path)
                {
                    return;
                }
                if (!File.Exists(path))
                {
                    Error?.Invoke(this, new ErrorEventArgs());
                    return;
                }
                Duration = AudioFileLength.Milliseconds(path);
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Start()
        {
            lock (_playingTime)
            {
                _playingTime.Start();
            }
            TimeCompletion();
        }

        /// <summary>
        /// Times the Completion for the end of the file as played on from the position now; a
        /// later start, pause or seek makes the timing stale.
        /// </summary>
        private void TimeCompletion()
        {
            int playCount;
            lock (_playingTime)
            {
                playCount = ++_playCount;
            }
            var remaining = Math.Max(0, (long)((Duration - CurrentPosition) / _playbackParams.Speed));
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                lock (_playingTime)
                {
                    if (playCount != _playCount || !_playingTime.IsRunning)
                    {
                        return;
                    }
                    if (CurrentPosition < Duration)
                    {
                        // The delay may end a moment early: the rest is timed again.
                        TimeCompletion();
                        return;
                    }
                    _playingTime.Reset();
                    _positionAtStart = Duration;
                }
                Completion?.Invoke(this, EventArgs.Empty);
            }, remaining);
        }

        public void Pause()
        {
            lock (_playingTime)
            {
                _positionAtStart = CurrentPosition;
                _playingTime.Reset();
                _playCount++;
            }
        }

        public void Stop()
        {
            // Stop only pauses here, so a later Start resumes from the same position. Android puts
            // the player in its stopped state, which needs prepare again before Start.
            Pause();
        }

        public void SeekTo(int msec)
        {
            lock (_playingTime)
            {
                _positionAtStart = Math.Max(0, Math.Min(Duration, msec));
                if (!_playingTime.IsRunning)
                {
                    return;
                }
                // The seek takes effect at once here. Android's seek completes asynchronously and
                // reports when done.
                _playingTime.Restart();
            }
            TimeCompletion();
        }

        public void Reset()
        {
            Pause();
            lock (_playingTime)
            {
                _path = null;
                _positionAtStart = 0;
                Duration = 0;
            }
        }

        public void Release()
        {
            // The player stays usable after Release here, as after Reset. Android's released
            // player can no longer be used.
            Reset();
        }

        public class ErrorEventArgs : EventArgs
        {
        }
    }
}
