using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.StandIn;
using AndroidHost;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.Helpers;
using Welrazo.Timing;
using Welrazo.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// Jobs 2, 3, 4 and 9: the metronome is played from the program's start and the clicks are
    /// measured in the WAV that AudioTrack wrote.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class MetronomeJobsTests
    {
        [Fact]
        public void SimpleMetronomePlaysTempoAndStopsFromNotification()
        {
            var vm = StartOnTab<SimpleMetronomePage>();
            Program.RunOnMainLoop(() => vm.MeterNumerator = vm.MeterDenominator = 4);

            var bpm = Play("tap ic_play_big.png", 2.2, "tap Stop");
            Assert.Empty(Host.ShownNotifications);
            Assert.False(vm.IsPlaying);
            Assert.Equal(new[] { 120, 120, 120, 120 }, bpm.Take(4));

            Do("type 90");
            Assert.Equal(new[] { 90, 90, 90 }, Play("tap ic_play_big.png", 2.2, "tap ic_stop_big.png").Take(3));
        }

        [Fact]
        public void QuickSavedMetronomeIsInItsPlaylistAfterRestart()
        {
            StartOnTab<SimpleMetronomePage>();
            Do("type 90");
            Do("tap Save metronome");
            Do("wait 0.5");
            Do("tap Sample playlist - simple metronomes");
            // The host types into the first entry only, so the name goes in as the entry would.
            Program.RunOnMainLoop(() => Find(Application.Current.MainPage).Text = "Quick 90");
            Do("tap OK");

            StartOnTab<SimpleMetronomePage>();
            var saved = Program.RunOnMainLoop(() =>
            {
                var playlist = StaticValues.Database.SelectPlaylists().Single(p => p.Name == "Sample playlist - simple metronomes");
                StaticValues.Database.SelectPlaylistMetronomes(playlist);
                var metronome = playlist.Metronomes.Single(m => m.Name == "Quick 90");
                StaticValues.Database.SelectMetronomeSequences(metronome);
                return metronome;
            });
            Assert.Equal(90, saved.MetronomeSequences.Single().Tempo);
        }

        [Fact]
        public void PracticeModeIncreasesTempoEveryTwoBars()
        {
            StartOnTab<SimpleMetronomePage>();
            Do("tap Practice mode");
            var vm = TabViewModel<PracticeModePage>();
            var modifier = vm.PracticeModeBeatModifier;
            // The settings dialog binds these; the fresh install's ad-free time passes the gate.
            Program.RunOnMainLoop(() => (vm.MeterNumerator, vm.MeterDenominator, vm.Tempo) = (2, 4, 100));
            Program.RunOnMainLoop(() => (modifier.TempoModifierUnitIndex, modifier.TempoModifier, modifier.TempoModifierTriggerValue, modifier.IsTempoIncreaseSelected) = (1, 5, 2, true));
            Do("wait 0.5");

            Assert.Equal(new[] { 100, 100, 100, 100, 105, 105, 105, 105, 110 }, Play("tap ic_play_big.png", 6, "tap ic_stop_big.png").Take(9));
        }

        [Fact]
        public void PlaylistMetronomePlaysSequencesInOrderAndNextSkips()
        {
            StartOnTab<SimpleMetronomePage>();
            var playlist = new Models.PlaylistModel { Name = "Two sequences", TrackCount = 2, Metronomes = new List<Models.MetronomeModel> { Metronome("First", 1, 120, 90), Metronome("Second", 2, 150) } };
            Program.RunOnMainLoop(() =>
            {
                StaticValues.Database.InsertPlaylistWithMetronomes(playlist);
                return true;
            });
            Do("tap Playlists");
            Do("tap Two sequences");
            Do("wait 1");
            var vm = Program.RunOnMainLoop(() => (MetronomePageViewModel)((ComplexMetronomePage)((MainPage)Application.Current.MainPage).CurrentPage).BindingContext);
            Assert.Equal("First", vm.CurrentMetronome.Name);

            Assert.Equal(new[] { 120, 120, 120, 120, 90, 90, 90 }, Play("tap ic_play_big.png", 4, "tap ic_stop_big.png").Take(7));

            Program.RunOnMainLoop(() =>
            {
                vm.ForwardCommand.Execute(null);
                return vm.TempoMultiplier = 0.5;
            });
            Assert.Equal("Second", vm.CurrentMetronome.Name);
            Assert.Equal(75, vm.Tempo);
        }

        [Fact]
        public void PracticeModeMutesBarsAfterTriggerForDuration()
        {
            StartOnTab<SimpleMetronomePage>();
            var patterns = Program.RunOnMainLoop(() =>
            {
                // Mute one bar after every two bars; each bar gets the pattern the last one played.
                var modifier = new PracticeModeBeatModifierViewModel(null) { MetronomeMuteTriggerValueUnitIndex = 1, MetronomeMuteDurationUnitIndex = 1, BarMuteTrigger = 2, BarMuteDuration = 1, IsMetronomeMuterSelected = true };
                modifier.Activate();
                var pattern = "3121";
                return Enumerable.Range(0, 5).Select(i => pattern = modifier.ApplyMetronomeModifier(100, pattern).beatPattern).ToList();
            });

            Assert.Equal(new[] { "3121", "0000", "3121", "3121", "0000" }, patterns);
        }

        [Fact]
        public void RendererTickLengthFollowsTempoAndBarBase()
        {
            var renderer = new MetronomeRenderer<byte> { CowbellSamples = new byte[] { 9 }, AccentSamples = new byte[] { 8 } };
            var settings = renderer.MetronomeSettings;
            (settings.Tempo, settings.MeterNumerator, settings.MeterDenominator, settings.BeatPattern) = (90, 3, 8, "320");
            renderer.RefreshRendererState();

            var bar = Enumerable.Range(0, 3).Select(i => renderer.RenderNextTick()).ToList();

            // An eighth at 90 BPM is 1/3 s: 14700 stereo 16-bit frames.
            Assert.All(bar, t => Assert.Equal(14700 * 4, t.Length));
            Assert.Equal(new byte[] { 9, 8, 0 }, bar.Select(t => t[0]));
            Assert.Equal(0, renderer.CurrentMetronomeTick);
        }

        /// <summary>
        /// A sequence of two bars of 2/4 at each tempo.
        /// </summary>
        private static Models.MetronomeModel Metronome(string name, int position, params int[] tempos) => new Models.MetronomeModel
        {
            Name = name,
            PositionOnPlaylist = position,
            SequenceCount = tempos.Length,
            MetronomeSequences = tempos.Select((t, i) => new Models.MetronomeSequenceModel { Tempo = t, MeterNumerator = 2, MeterDenominator = 4, BeatPattern = "21", LoopCount = 2, SequencePosition = i + 1 }).ToList(),
        };

        /// <summary>
        /// The database keeps the tables of the process's first data folder, so a process that
        /// has started the app goes on with its folder.
        /// </summary>
        private static MetronomePageViewModel StartOnTab<TPage>()
        {
            Program.Start(Application.Current != null ? Host.DataFolder : Path.Combine(Path.GetTempPath(), "welrazo-metronome-" + Guid.NewGuid().ToString("N")), null);
            Program.Settle();
            Do("wait 0.5");
            return TabViewModel<TPage>();
        }

        private static MetronomePageViewModel TabViewModel<TPage>()
        {
            return Program.RunOnMainLoop(() =>
            {
                var tabs = (MetronomeTabsPage)((MainPage)Application.Current.MainPage).CurrentPage;
                Assert.IsType<TPage>(tabs.CurrentTab);
                return (MetronomePageViewModel)((Page)tabs.CurrentTab).BindingContext;
            });
        }

        private static void Do(string line)
        {
            Program.Execute(line);
            Program.Settle();
        }

        private static Entry Find(Element root)
        {
            if (root is Entry entry && entry.StyleId == "EntryMetronomeName")
            {
                return entry;
            }
            var children = root is IPageController page ? page.InternalChildren.OfType<Element>() : ((IElementController)root).LogicalChildren;
            return children.Select(Find).FirstOrDefault(f => f != null);
        }

        /// <summary>
        /// Plays for the seconds given and returns the tempo of each gap between clicks in its WAV.
        /// </summary>
        private static List<int> Play(string start, double seconds, string stop)
        {
            Do(start);
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Do(stop);
            string file;
            lock (Host.AudioTrackFiles)
            {
                // The engine makes its next track when it stops, so the newest one is still empty.
                file = Host.AudioTrackFiles.Last(f => new FileInfo(f).Length > 44);
            }
            var wav = File.ReadAllBytes(file);
            var onsets = new List<double>();
            for (int frame = 0, last = -44100; 44 + frame * 4 + 1 < wav.Length; frame++)
            {
                if (Math.Abs((int)BitConverter.ToInt16(wav, 44 + frame * 4)) > 2000)
                {
                    if (frame - last > 2205)
                    {
                        onsets.Add(frame / 44100.0);
                    }
                    last = frame;
                }
            }
            return onsets.Zip(onsets.Skip(1), (a, b) => (int)Math.Round(60 / (b - a))).ToList();
        }
    }
}
