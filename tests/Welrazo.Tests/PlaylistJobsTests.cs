using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AndroidHost;
using Welrazo.Helpers;
using Welrazo.MetronomeAudioTrack.Engine.AudioDecoders;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// Jobs 5-8, 10 and 11: playlists, their editor, import, export and audio tracks, from the
    /// program's start; files are picked through the host's pick command.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class PlaylistJobsTests
    {
        private static string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Program.Execute(command);
                Program.Settle();
            }
            return Program.RunOnMainLoop(() => PagePrinter.Read().Text);
        }

        /// <summary>
        /// Starts on a new data folder; a free user has no ad-free time left.
        /// </summary>
        private static string Start(bool isFree = false)
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "welrazo-i7-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataFolder, "shared_prefs"));
            File.WriteAllText(Path.Combine(dataFolder, "shared_prefs", "com.welrazo_preferences.json"), "{\"RemainingOfflineTimeSeconds\":" + (isFree ? 0 : 1800) + "}");
            // The schema and default settings are made once per process; a new data folder gets
            // them as on a first start.
            if (Xamarin.Forms.Application.Current != null)
            {
                Android.StandIn.Host.DataFolder = dataFolder;
                new GlobalSettings();
                new Welrazo.Database.DatabaseManager();
            }
            Program.Start(dataFolder, null);
            Program.Settle();
            Run("tap Playlists", "wait 1", "tap ic_fab_add", "wait 1", "tap X", "tap Yes");
            return dataFolder;
        }

        private static string Dump(string playlistName) => string.Join(";", Program.RunOnMainLoop(() =>
        {
            var playlist = StaticValues.Database.SelectPlaylists().Last(p => p.Name == playlistName);
            StaticValues.Database.SelectPlaylistMetronomes(playlist);
            return playlist.Metronomes.Select(m =>
            {
                StaticValues.Database.SelectMetronomeSequences(m);
                StaticValues.Database.SelectMetronomeMarkers(m);
                return m.Name + ":" + string.Join(",", m.MetronomeSequences.Select(s => $"{s.Tempo} {s.MeterNumerator}/{s.MeterDenominator} {s.BeatPattern} x{s.LoopCount}"))
                    + ":" + string.Join(",", m.MetronomeMarkers.Select(k => k.BarNumber + " " + k.Name));
            }).ToList();
        }));

        private static string CreateGig()
        {
            var dataFolder = Start();
            Run("type Gig", "tap ic_fab_add", "tap ic_fab_add", "tap Unnamed metronome", "tap ic_fab_add", "wait 1", "tap OK", "wait 1",
                "tap ic_fab_add", "wait 1", "tap OK", "wait 1", "tap Markers", "tap ic_fab_add", "wait 1", "tap OK", "wait 1", "wait 1", "back", "back");
            return dataFolder;
        }

        [Fact]
        public void ExportedCtpAndCtmImportAsEqualPlaylistAndMetronome()
        {
            CreateGig();
            var folder = Path.Combine(Path.GetTempPath(), "welrazo-i7-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Run("tap Export", "wait 1", "tap [toolbar] Export", "wait 1", "tap One playlist file", "wait 1", "pick " + folder, "wait 1", "tap Ok",
                "tap [toolbar] Export", "wait 1", "tap Separate metronome files", "wait 1", "pick " + folder, "wait 1", "tap Ok", "back", "wait 1");
            var exported = Dump("Gig");

            Run("tap Import playlist", "wait 1", "pick " + Path.Combine(folder, "Gig", "Gig.ctp"), "wait 1");
            Assert.Equal(2, Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Count(p => p.Name == "Gig")));
            Assert.Equal(exported, Dump("Gig"));

            Run("tap ic_fab_add", "wait 1", "type Setlist", "tap Import metronome", "wait 1", "pick " + Path.Combine(folder, "Gig", "Unnamed metronome.ctm"), "wait 1", "back");
            Assert.Equal(exported.Split(';')[0], Dump("Setlist"));
        }

        [Fact]
        public void SharedPlaylistGoesToShareIntentAndStudioExportRendersWav()
        {
            CreateGig();
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try
            {
                Run("tap Share", "wait 1", "tap [toolbar] Share", "wait 1", "tap One playlist file", "wait 2", "back", "wait 1");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[intent] android.intent.action.SEND type=application/ctp", shown.ToString());

            var folder = Path.Combine(Path.GetTempPath(), "welrazo-i7-studio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Run("tap Export", "wait 1", "tap [toolbar] Export", "wait 1", "tap Export as audio tracks", "wait 1", "pick " + folder, "wait 5");

            // Two bars of 4/4 at 120 BPM: 4 s of 16-bit stereo at 44100 Hz.
            Assert.Equal(44 + 4 * 44100 * 4, new FileInfo(Path.Combine(folder, "Gig", "Unnamed metronome_metronome.wav")).Length);
        }

        [Fact]
        public void Mp3AttachesAsAudioTrackAndItsLengthShows()
        {
            var mp3 = MakeMp3();
            Start();
            Run("tap ic_fab_music_note", "wait 1", "pick " + mp3, "wait 2", "tap tone", "wait 1", "tap Markers", "wait 1");

            var screen = Run("tap ic_fab_add", "wait 1");
            Assert.Contains("Edit marker", screen);
            Assert.Contains("00:03", screen);
            Assert.EndsWith(".mp3", Program.RunOnMainLoop(() => StaticValues.Database.SelectAllMetronomes().Last(m => m.Name == "tone").AudioTrackFullPath));
        }

        [Fact]
        public void Mp3DecodesToItsLengthAndNegativeOffsetPlaysSilenceFirst()
        {
            using (var decoder = new Mp3AudioDecoder(MakeMp3()))
            {
                // 3 s at 44100 Hz, and the encoder's padding.
                Assert.InRange(decoder.AudioFramesCount, 3 * 44100, 3 * 44100 + 4000);

                var buffer = new float[4096];
                decoder.Seek(-decoder.FrameSize * buffer.Length);
                Assert.Equal(0, decoder.ReadSamples(buffer, 0, buffer.Length));
                Assert.All(buffer, sample => Assert.Equal(0f, sample));
                decoder.Seek(44100 * 2);
                decoder.ReadSamples(buffer, 0, buffer.Length);
                Assert.Contains(buffer, sample => Math.Abs(sample) > 0.1f);
            }
        }

        private static string MakeMp3()
        {
            var path = Path.Combine(Path.GetTempPath(), "welrazo-i7-" + Guid.NewGuid().ToString("N"), "tone.mp3");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Process.Start("sox", $"-n -r 44100 -c 2 {path} synth 3 sine 440 vol 0.5").WaitForExit();
            return path;
        }
    }
}
