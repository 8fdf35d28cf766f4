using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.StandIn;
using Xunit;

namespace Welrazo.Tests
{
    public class AndroidHostTests
    {
        private static readonly List<string> LifecycleEvents = new List<string>();

        [Fact]
        public void StartedActivityRunsItsLifecycle()
        {
            LifecycleEvents.Clear();

            Application.Context.StartActivity(new Intent(Application.Context, typeof(LauncherActivity)));

            Assert.Equal(new[]
            {
                "Launcher.OnCreate", "Launcher.OnStart", "Launcher.OnResume", "Launcher.OnPause",
                "Main.OnCreate", "Main.OnStart", "Main.OnResume",
                "Launcher.OnStop", "Launcher.OnDestroy"
            }, LifecycleEvents);
            Assert.IsType<MainActivity>(Activity.Foreground);
        }

        [Fact]
        public void PcmWrittenToAudioTrackLandsInWavFile()
        {
            var track = new AudioTrack(Android.Media.Stream.Music, 44100, ChannelOut.Stereo, Encoding.Pcm16bit, 44100, AudioTrackMode.Stream);
            track.SetStereoVolume(1f, 0.5f);
            var pcm = new byte[4410 * 4];
            for (var i = 0; i < pcm.Length; i += 2)
            {
                BitConverter.GetBytes((short)1000).CopyTo(pcm, i);
            }

            track.Write(pcm, 0, pcm.Length);
            track.Release();

            string path;
            lock (Host.AudioTrackFiles)
            {
                path = Host.AudioTrackFiles[Host.AudioTrackFiles.Count - 1];
            }
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                Assert.Equal(44 + pcm.Length, reader.BaseStream.Length);
                Assert.Equal("RIFF", new string(reader.ReadChars(4)));
                Assert.Equal(36 + pcm.Length, reader.ReadInt32());
                Assert.Equal("WAVEfmt ", new string(reader.ReadChars(8)));
                Assert.Equal(16, reader.ReadInt32());
                Assert.Equal(1, reader.ReadInt16());
                Assert.Equal(2, reader.ReadInt16());
                Assert.Equal(44100, reader.ReadInt32());
                Assert.Equal(176400, reader.ReadInt32());
                Assert.Equal(4, reader.ReadInt16());
                Assert.Equal(16, reader.ReadInt16());
                Assert.Equal("data", new string(reader.ReadChars(4)));
                Assert.Equal(pcm.Length, reader.ReadInt32());
                Assert.Equal(1000, reader.ReadInt16());
                Assert.Equal(500, reader.ReadInt16());
            }
        }

        [Activity(NoHistory = true)]
        public class LauncherActivity : Activity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                LifecycleEvents.Add("Launcher.OnCreate");
                StartActivity(new Intent(this, typeof(MainActivity)));
            }

            protected override void OnStart() => LifecycleEvents.Add("Launcher.OnStart");

            protected override void OnResume() => LifecycleEvents.Add("Launcher.OnResume");

            protected override void OnPause() => LifecycleEvents.Add("Launcher.OnPause");

            protected override void OnStop() => LifecycleEvents.Add("Launcher.OnStop");

            protected override void OnDestroy() => LifecycleEvents.Add("Launcher.OnDestroy");
        }

        public class MainActivity : Activity
        {
            protected override void OnCreate(Bundle savedInstanceState) => LifecycleEvents.Add("Main.OnCreate");

            protected override void OnStart() => LifecycleEvents.Add("Main.OnStart");

            protected override void OnResume() => LifecycleEvents.Add("Main.OnResume");

            protected override void OnPause() => LifecycleEvents.Add("Main.OnPause");

            protected override void OnStop() => LifecycleEvents.Add("Main.OnStop");
        }
    }
}
