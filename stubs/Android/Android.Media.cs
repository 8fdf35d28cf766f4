// Stand-in for the Android host: the Android.Media types the Android parts call. The recorder
// writes a content-less file at its output; the extractor reads WAV headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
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

    public class MediaRecorder : Java.Lang.Object
    {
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
            File.WriteAllBytes(_outputPath, new byte[0]);
        }

        public void Stop()
        {
            if (!File.Exists(_outputPath))
            {
                File.WriteAllBytes(_outputPath, new byte[0]);
            }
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
            return flags.HasFlag(GetDevicesTargets.Inputs)
                ? new[] { new AudioDeviceInfo(1, AudioDeviceType.BuiltinMic) }
                : new AudioDeviceInfo[0];
        }
    }

    public class MediaScannerConnection : Java.Lang.Object
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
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
            return _integers[name];
        }

        public void SetInteger(string name, int value)
        {
            _integers[name] = value;
        }
    }
}
