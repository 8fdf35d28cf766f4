using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;
using AndroidHost;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.Helpers;
using Welrazo.Timing;
using Welrazo.ViewModels;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// The metronome is played from the program's start and the clicks are measured in the WAV
    /// that AudioTrack wrote.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class MetronomeTests
    {
        [Fact]
        public void SimpleMetronomePlaysTempoAndStopsFromNotification()
        {
            // The view model is kept so the test can later check whether it is still playing.
            var vm = StartOnTab<SimpleMetronomePage>();
            // 8/8 to 5/8: the open time-signature dialog's "-" is tapped, not the tempo's.
            TapUntil("8 / 8", "Beats per bar");
            // "-" is tapped until the numerator reaches 5 / 8.
            TapUntil("-", "[tap] 5 / 8");
            Until("tap ic_arrow_right.png", "Beats per bar", false);

            // Eighths at 120 BPM.
            Assert.Equal(new[] { 240, 240, 240, 240, 240 }, Play("tap ic_play_big.png", 5, "tap Stop"));
            // Stop in the notification must end playback and remove the notification before the
            // next play starts.
            Until(() => !vm.IsPlaying && Host.ShownNotifications.Count == 0);

            Do("slide [slider] 90");
            // Worked numbers: slider 90 gives eighths at 180 per minute, a gap of 1/3 s; 60 /
            // (1/3) = 180.
            Assert.Equal(new[] { 180, 180, 180 }, Play("tap ic_play_big.png", 3, "tap ic_stop_big.png"));
        }

        [Fact]
        public void TempoButtonsStepByTheSettingsStep()
        {
            StartOnTab<SimpleMetronomePage>();
            // Sets the tempo step in Miscellaneous from 1 to 10.
            Do("tap [menu]", "tap Settings", "tap Miscellaneous", "tap 1", "type 10", "key Enter", "back", "back");
            Until("slide [slider] 120", "[slider] : 120");
            // With step 10, "+" takes 120 to 130; once the step is back to 1, "-" takes 130 to
            // 129.
            Until("tap +", "[slider] : 130");

            Do("tap [menu]", "tap Settings", "tap Miscellaneous", "tap 10", "type 1", "key Enter", "back", "back");
            Until("tap -", "[slider] : 129");
        }

        [Fact]
        public void QuickSavedMetronomeIsInItsPlaylistAfterRestart()
        {
            StartOnTab<SimpleMetronomePage>();
            Do("slide [slider] 90");
            Until("tap Save metronome", "Sample playlist - simple metronomes");
            Do("tap Sample playlist - simple metronomes");
            Do("tap (Metronome name)");
            Do("type Quick 90");
            // The dialog is closed once the typed name no longer shows.
            Until("tap OK", "Quick 90", false);

            // The playlists page reads the database again after the restart.
            StartOnTab<SimpleMetronomePage>();
            // After the restart the playlist must still list the quick-saved metronome.
            Until("tap Playlists", "Sample playlist - simple metronomes");
            Until("tap Sample playlist - simple metronomes", "Quick 90 | 90 BPM");
        }

        [Fact]
        public void PracticeModeIncreasesTempoEveryTwoBars()
        {
            StartOnTab<SimpleMetronomePage>();
            Do("tap Practice mode");
            TabViewModel<PracticeModePage>();
            // 2/4 through the time-signature dialog (the page makes it after it shows), and the
            // tempo typed after a long press on the wheel.
            TapUntil("8 / 8", "Beats per bar");
            TapUntil("-", "[button] 2 / 8");
            // The numerator has reached 2, and "- #2" then takes the bar from 2 / 8 to 2 / 4.
            TapUntil("- #2", "[button] 2 / 4");
            Until("tap ic_arrow_right.png", "Beats per bar", false);
            Do("hold [wheel]", "type 100");
            Until("tap OK", "[wheel] : 100");
            // The fresh install's ad-free time passes the licence gate.
            TapUntil("Practice settings", "Tempo increase: off");
            Do("tap Tempo increase: off");
            // Tempo increase 10 is replaced by 5, and the bar count 4 by 2.
            Do("tap 10");
            Do("type 5");
            Do("tap 4");
            Do("type 2");
            Do("tap ic_arrow_right.png");

            // Worked numbers: 2/4 has 2 beats a bar, so two bars give 4 clicks at 100, then 4 at
            // 105, then 110.
            Assert.Equal(new[] { 100, 100, 100, 100, 105, 105, 105, 105, 110 }, Play("tap ic_play_big.png", 9, "tap ic_stop_big.png"));
        }

        [Fact]
        public void PlaylistMetronomePlaysSequencesInOrderAndSkips()
        {
            StartOnTab<SimpleMetronomePage>();
            // Two bars of 2/4 at 120, then two at 90; the marker at bar 3 is the start of the
            // second sequence.
            var first = Metronome("First", 1, 120, 90);
            first.MetronomeMarkers = new List<Models.MetronomeMarkerModel> { new Models.MetronomeMarkerModel { BarNumber = 3, Name = "Bridge" } };
            var playlist = new Models.PlaylistModel { Name = "Two sequences", TrackCount = 2, Metronomes = new List<Models.MetronomeModel> { first, Metronome("Second", 2, 150) } };
            // RunOnMainLoop takes a function with a result, hence the true.
            Program.RunOnMainLoop(() =>
            {
                StaticValues.Database.InsertPlaylistWithMetronomes(playlist);
                return true;
            });
            Until("tap Playlists", "Two sequences");
            Until("tap Two sequences", "[label] 120 BPM");

            // Bars 1-2 are the first sequence, 3-4 the second; forward and rewind go 3 bars.
            Until("tap ic_fast_forward_small.png", "[label] 90 BPM");
            Until("tap ic_rewind_small.png", "[label] 120 BPM");
            // Four clicks at 120 from the two bars of the first sequence, then 90.
            Assert.Equal(new[] { 120, 120, 120, 120, 90, 90, 90 }, Play("tap ic_play_big.png", 7, "tap ic_stop_big.png"));
            // A bar sought while stopped is where Play starts.
            Until("tap ic_rewind_small.png", "[label] 120 BPM");
            TapUntil("ic_arrow_left.png", "Bridge");
            Until("tap Bridge", "[label] 90 BPM");
            Assert.Equal(new[] { 90, 90, 90 }, Play("tap ic_play_big.png", 3, "tap ic_stop_big.png"));
            // So is a bar the timeline is slid to; the metronome ends with its last bar's 2 beats.
            Until("tap ic_rewind_small.png", "[label] 120 BPM");
            // Bar 4 is the metronome's last bar, so its 2 beats give a single gap at 90.
            Until("slide [slider] 4", "[label] 90 BPM");
            var played = Tracks();
            // Waits for playback to start, and then for it to stop by itself at the end.
            Until("tap ic_play_big.png", "ic_stop_big.png");
            Until("wait 0.1", "ic_play_big.png");
            // Only the track made by this play is measured.
            Assert.Equal(new[] { 90 }, Gaps(Tracks().Except(played).First()));

            Until("tap ic_skip_next.png", "[page] Second");
            TapUntil("x1.00", "Multiply the tempo");
            // Ten taps of "-" take the multiplier from x1.00 to the one that turns 150 BPM into
            // 75.
            for (var i = 0; i < 10; i++)
            {
                Do("tap -");
            }
            Until("tap OK", "[label] 75 BPM");
            Until("tap ic_skip_previous.png", "[page] First");
        }

        [Fact]
        public void PracticeModeMutesBarsAfterTriggerForDuration()
        {
            StartOnTab<SimpleMetronomePage>();
            // Each call gets the previous call's pattern, so the expected "3121" right after
            // "0000" shows the modifier restores the pattern itself.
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
            // Single-sample sounds, so each tick's first byte shows what was rendered: 9 for beat
            // '3', 8 for '2', and 0 for '0'.
            var renderer = new MetronomeRenderer<byte> { CowbellSamples = new byte[] { 9 }, AccentSamples = new byte[] { 8 } };
            var settings = renderer.MetronomeSettings;
            (settings.Tempo, settings.MeterNumerator, settings.MeterDenominator, settings.BeatPattern) = (90, 3, 8, "320");
            renderer.RefreshRendererState();

            // Three ticks make one 3/8 bar.
            var bar = Enumerable.Range(0, 3).Select(i => renderer.RenderNextTick()).ToList();

            // An eighth at 90 BPM is 1/3 s: 14700 stereo 16-bit frames.
            Assert.All(bar, t => Assert.Equal(14700 * 4, t.Length));
            Assert.Equal(new byte[] { 9, 8, 0 }, bar.Select(t => t[0]));
            // After a full bar the tick counter is back at 0.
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
        /// The database keeps the process's first data folder: a restart goes on with it.
        /// </summary>
        private static MetronomePageViewModel StartOnTab<TPage>()
        {
            StartOnProcessFolder();
            // The null-conditional operators keep the condition false while the app is still
            // building its pages.
            Until(() => Program.RunOnMainLoop(() => ((Application.Current?.MainPage as MainPage)?.CurrentPage as MetronomeTabsPage)?.CurrentTab is TPage));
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

        /// <summary>
        /// Plays until its new track holds the count of gaps between clicks; returns their tempos.
        /// </summary>
        private static List<int> Play(string start, int count, string stop)
        {
            // Tracks that exist before the start, so the new one is found with Except.
            var played = Tracks();
            Do(start);
            var bpm = new List<int>();
            // The gap list is rebuilt on each poll until it holds count gaps.
            Until(() => (bpm = Gaps(Tracks().Except(played).FirstOrDefault())).Count >= count);
            Do(stop);
            return bpm.Take(count).ToList();
        }

        private static List<string> Tracks()
        {
            lock (Host.AudioTrackFiles)
            {
                // Files of 44 bytes or less hold only a WAV header, so no audio has been written
                // yet.
                return Host.AudioTrackFiles.Where(f => new FileInfo(f).Length > 44).ToList();
            }
        }

        private static List<int> Gaps(string file)
        {
            if (file == null)
            {
                return new List<int>();
            }
            var onsets = new List<double>();
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var wav = new byte[stream.Length];
                stream.Read(wav, 0, wav.Length);
                // Frames are 4 bytes of stereo 16-bit audio after the 44-byte header, and only the
                // left sample is read. A frame above 2000 starts a click only if more than 2205
                // frames (0.05 s at 44100 Hz) follow the previous loud frame. Starting last at
                // -44100 lets the first loud frame count.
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
            }
            // Each gap between onsets is turned into beats per minute; for example, 0.25 s gives
            // 60 / 0.25 = 240.
            return onsets.Zip(onsets.Skip(1), (a, b) => (int)Math.Round(60 / (b - a))).ToList();
        }
    }
}
