/*
 * These tests drive the app through the host's text commands and check two things: the screen
 * text, and the database as read on the main loop. Most tests begin with Start, which opens a new
 * data folder and an empty playlist editor. CreateGig builds a playlist on top of that, and Dump
 * turns it into a string so restart, export and import can be compared. Pick answers a file
 * chooser only after the app has asked for a document. Two tests call the MP3 and WAV decoders
 * directly, on files made with sox or with AudioDataOperations' header.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.StandIn;
using AndroidHost;
using Welrazo.Helpers;
using Welrazo.MetronomeAudioTrack.Engine.AudioDecoders;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Playlists, their editor, import, export and audio tracks, from the program's start; files
    /// are picked through the host's pick command.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class PlaylistTests
    {
        /// <summary>
        /// The free-licence test waits for this dialog text to appear, and then for it to be gone
        /// after Ok.
        /// </summary>
        private const string LicenceRefused = "Your license does not include this feature.";

        private static void Pick(string path)
        {
            // The pick is sent only after the host holds a pending document request, so it answers
            // the chooser that the last tap opened.
            Until(() => Host.PendingDocumentRequest != null);
            Do("pick " + path);
        }

        /// <summary>
        /// Splitting on the text gives one piece more than there are non-overlapping matches. For
        /// example, two matches give three pieces, so the count is 2.
        /// </summary>
        private static int Count(string text) => Screen().Split(text).Length - 1;

        /// <summary>
        /// The GUID in "N" form is 32 hex digits with no dashes, so each call gets a folder of its
        /// own.
        /// </summary>
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welrazo-playlists-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Opens a new playlist on a new data folder. The ad-free time (none for a free user) is
        /// set as the app sets it: with the ad-free timer stopped, which the playlists tab does
        /// (a running timer writes its own count back).
        /// </summary>
        private static string Start(bool isFree = false)
        {
            var dataFolder = StartOnFreshFolder();
            Until("tap Playlists", "ic_fab_add");
            Program.RunOnMainLoop(() =>
            {
                // The editor's tutorial is skipped, as its own "Yes" does.
                StaticValues.Settings.IsEditPlaylistlDialogDisabled = true;
                // The lambda returns the assigned value so RunOnMainLoop has a result. The value
                // is 1800 seconds for a paid user and 0 when isFree.
                return StaticValues.Settings.RemainingOfflineTimeSeconds = isFree ? 0 : 1800;
            });
            // The new playlist's editor is open and empty, and the callers' next "type" command
            // names it.
            Until("tap ic_fab_add", "This playlist has no metronomes.");
            return dataFolder;
        }

        /// <summary>
        /// Each metronome becomes "name:sequences:markers". Sequences are written as "tempo num/den
        /// pattern xloops" and separated by commas, markers as "bar name", and metronomes are
        /// joined with ";". Two dumps are equal only if order, settings and markers all match.
        /// </summary>
        private static string Dump(string playlistName) => string.Join(";", Program.RunOnMainLoop(() =>
        {
            var db = StaticValues.Database;
            // Last is used because after an import two playlists share the name, and the dump is
            // taken of the one listed last.
            var playlist = db.SelectPlaylists().Last(p => p.Name == playlistName);
            // These selects fill the model's own lists (Metronomes, MetronomeSequences,
            // MetronomeMarkers), which the code then reads, so their return values are not used.
            db.SelectPlaylistMetronomes(playlist);
            return playlist.Metronomes.Select(m =>
            {
                db.SelectMetronomeSequences(m);
                db.SelectMetronomeMarkers(m);
                return m.Name + ":" + string.Join(",", m.MetronomeSequences.Select(s => $"{s.Tempo} {s.MeterNumerator}/{s.MeterDenominator} {s.BeatPattern} x{s.LoopCount}"))
                    + ":" + string.Join(",", m.MetronomeMarkers.Select(k => k.BarNumber + " " + k.Name));
            }).ToList();
        }));

        private static void AddSequence(int count)
        {
            Until("tap ic_fab_add", "Edit sequence");
            // The row's count reaching the expected number shows the OK was stored. The next line
            // then waits for the dialog to close, so the following call starts on the metronome
            // page.
            TapUntil("OK", $"Sequences: {count} |");
            Until("wait 0.1", "Edit sequence", false);
        }

        // "Gig": a metronome with two sequences and a marker, and one with a sequence.
        private static string CreateGig()
        {
            var dataFolder = Start();
            Do("type Gig");
            Until("tap ic_fab_add", "Sequences: 0");
            Do("tap ic_fab_add");
            // The editor adds the first metronome and the second tap adds another, so two rows
            // with zero sequences must show before one is opened.
            Until(() => Count("Unnamed metronome | Sequences: 0") == 2);
            // This taps a row with no sequences. Once the first metronome has sequences, the same
            // command at the later tap can only reach the second one.
            Until("tap Unnamed metronome | Sequences: 0", "[button] Markers");
            AddSequence(1);
            AddSequence(2);
            Do("tap Markers");
            Until("tap ic_fab_add", "Edit marker");
            // The first marker is listed at bar 1 with the default name.
            TapUntil("OK", "1. | Unnamed marker");
            Until("wait 0.1", "Edit marker", false);
            Until("back", "[button] Markers", false);
            Until("tap Unnamed metronome | Sequences: 0", "[button] Markers");
            AddSequence(1);
            Until("back", "[button] Markers", false);
            Until("back", "[row] Gig | Metronomes: 2");
            return dataFolder;
        }

        [Fact]
        public void PlaylistSurvivesRestartIsRenamedAndDeletedAfterAsking()
        {
            var dataFolder = CreateGig();
            var created = Dump("Gig");
            // The first metronome has two sequences and a marker at bar 1; the second has one
            // sequence and no markers.
            Assert.Matches("^Unnamed metronome:[^:,]+,[^:,]+:1 Unnamed marker;Unnamed metronome:[^:,]+:$", created);

            // Starting again on the same folder checks that the stored playlist reads back
            // unchanged.
            StartOn(dataFolder);
            Until("tap Playlists", "[row] Gig | Metronomes: 2");
            Assert.Equal(created, Dump("Gig"));

            Until("tap Edit", "[tap] Unnamed metronome | Sequences: 2");
            Do("type Live");
            // A long press on the second metronome marks it for reordering; a tap on the first moves it there.
            // Back ends the reordering, then leaves.
            Do("hold Unnamed metronome | Sequences: 1", "tap Unnamed metronome | Sequences: 2", "back");
            Until("back", "[row] Live | Metronomes: 2");
            // The reorder swaps the two metronomes, so the dump's entries appear in reverse order.
            Assert.Equal(string.Join(";", created.Split(';').Reverse()), Dump("Live"));

            Until("tap Remove", "Do you want to delete this playlist?");
            // After No, the playlist row must still be listed.
            Assert.Contains("[row] Live", Until("tap No", "Do you want to delete", false));
            Until("tap Remove", "Do you want to delete this playlist?");
            Until("tap Yes", "[row] Live", false);
        }

        // Opens the export or share page's menu and taps the kind of export.
        private static string Export(string page, string kind, string shown)
        {
            Until("tap " + page, "[page] " + page + " metronomes");
            // The toolbar is tapped until the menu shows the chosen kind.
            TapUntil("[toolbar] " + page, kind);
            return Until("tap " + kind, shown);
        }

        [Fact]
        public void ExportedFilesImportEqualAndSharedOrAudioExportedPlaylistIsSent()
        {
            CreateGig();
            var folder = NewFolder();
            // All three kinds are written into the same picked folder, and the later imports and
            // the WAV check read from it.
            foreach (var kind in new[] { "One playlist file", "Separate metronome files", "Export as audio tracks" })
            {
                Export("Export", kind, "Exporting metronomes");
                Pick(folder);
                Until("wait 0.1", "[dialog] Success");
                Until("tap Ok", "[dialog]", false);
                Until("back", "[row] Gig");
            }
            // Two bars of 4/4 at 120 BPM: 4 s of 16-bit stereo at 44100 Hz.
            var wav = File.ReadAllBytes(Path.Combine(folder, "Gig", "Unnamed metronome_metronome.wav"));
            // The 44-byte header comes first. Then 4 s × 44100 frames × 4 bytes (2 channels × 2
            // bytes) gives 705,600 bytes, so the file is 705,644 bytes in all.
            Assert.Equal(44 + 4 * 44100 * 4, wav.Length);
            // The header's RIFF and data sizes describe the file.
            Assert.Equal((wav.Length - 8, wav.Length - 44), (BitConverter.ToInt32(wav, 4), BitConverter.ToInt32(wav, 40)));
            // Sharing hands the playlist file to a send intent rather than writing it to the
            // folder.
            Export("Share", "One playlist file", "[intent] android.intent.action.SEND type=application/ctp");
            Until("back", "[row] Gig");
            var exported = Dump("Gig");

            Do("tap Import playlist");
            Pick(Path.Combine(folder, "Gig", "Gig.ctp"));
            // The import has finished once a second playlist named Gig exists.
            Until(() => Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Count(p => p.Name == "Gig")) == 2);
            // Dump reads the last Gig, so this compares the imported copy with the exported one.
            Assert.Equal(exported, Dump("Gig"));

            Until("tap ic_fab_add", "This playlist has no metronomes.");
            Do("type Setlist");
            // Import metronome inside a new playlist adds the single-metronome file to it.
            Until("tap Import metronome", "[page] Setlist");
            Pick(Path.Combine(folder, "Gig", "Unnamed metronome.ctm"));
            Until("wait 0.1", "Sequences: 2");
            // The imported metronome must match the first metronome of the exported playlist.
            Assert.Equal(exported.Split(';')[0], Dump("Setlist"));
        }

        [Fact]
        public void UndecodableFileIsReportedAndMp3AttachesWithItsLengthShownAndPlaysToItsEnd()
        {
            var mp3 = MakeMp3();
            var text = Path.Combine(Path.GetDirectoryName(mp3), "notes.mp3");
            // A text file with an .mp3 extension is picked first to reach the error path.
            File.WriteAllText(text, "not audio");
            Start();
            Do("type Backing");
            Do("tap ic_fab_music_note");
            Pick(text);
            Until("wait 0.1", "the file could not be opened.");
            Until("tap Ok", "[dialog] Error", false);

            Do("tap ic_fab_music_note");
            Pick(mp3);
            // The attached track takes its name from the file, so the row reads "tone".
            Until("tap tone | Audio track", "[button] Markers");
            Until("tap Markers", "This metronome has no markers.");
            // The marker dialog's position range reaches 00:03, the length of the three-second
            // tone.
            Assert.Contains("Edit marker", Until("tap ic_fab_add", "00:03"));
            // Exactly one stored metronome points at an .mp3 file.
            Assert.Equal(new[] { "tone" }, Program.RunOnMainLoop(() => StaticValues.Database.SelectAllMetronomes().Where(m => m.AudioTrackFullPath?.EndsWith(".mp3") == true).Select(m => m.Name)));

            // With a bar of 4/4 it is an audio-track metronome: played to its end, the page stops.
            Until("tap Cancel", "Edit marker", false);
            Do("tap Sequences", "tap ic_fab_add");
            TapUntil("OK", "Audio track metronome | tone");
            Until("back", "[button] Markers", false);
            Until("back", "[row] Backing");
            Until("tap Backing", "[page] tone");
            Until("tap ic_play_big.png", "Welrazo: tone");
            // When playback reaches the track's end, the title text disappears and the play icon
            // is back.
            Assert.Contains("ic_play_big.png", Until("wait 0.1", "Welrazo: tone", false));

            // Looped, its one bar shows as repeated endlessly.
            Until("back", "[row] Backing");
            Until("tap Edit", "[tap] tone | Audio track metronome");
            Until("tap tone | Audio track metronome", "[button] ic_settings.png");
            Until("tap ic_settings.png", "Loop the audio track: off");
            Until("tap Loop the audio track: off", "Loop the audio track: on");
            Until("tap OK", "Audio track settings", false);
            Until("back", "[button] Markers", false);
            Until("back", "[row] Backing");
            // With looping on, the bar count shows as endless.
            Until("tap Backing", "1 x (∞)");
        }

        [Fact]
        public void FreeLicenceRefusesSeventhMetronomeAndFourthSequence()
        {
            Start(isFree: true);
            // A process's first start also stores the sample playlists' four.
            var stored = Program.RunOnMainLoop(() => StaticValues.Database.SelectAllMetronomes().Count);
            // The loop adds metronomes until the stored total reaches six. For example, with four
            // stored it adds two, and the next add would be the seventh.
            for (var added = 1; stored + added <= 6; added++)
            {
                Do("tap ic_fab_add");
                Until(() => Count("Unnamed metronome | Sequences: 0") == added);
            }
            Until("tap ic_fab_add", LicenceRefused);
            Until("tap Ok", LicenceRefused, false);

            Until("tap Unnamed metronome | Sequences: 0", "[button] Markers");
            AddSequence(1);
            AddSequence(2);
            AddSequence(3);
            // The refusal comes instead of the sequence dialog, so no fourth sequence is opened.
            Assert.DoesNotContain("Edit sequence", Until("tap ic_fab_add", LicenceRefused));
            Until("tap Ok", LicenceRefused, false);
        }

        [Fact]
        public void Mp3DecodesToItsLengthWithSilenceBeforeANegativeOffsetAndAfterTheEnd()
        {
            using (var decoder = new Mp3AudioDecoder(MakeMp3()))
            {
                // 3 s at 44100 Hz, and the encoder's padding.
                Assert.InRange(decoder.AudioFramesCount, 3 * 44100, 3 * 44100 + 4000);

                var buffer = new float[4096];
                // A seek to a negative position is allowed; the read from there returns 0 and the
                // buffer is silence.
                decoder.Seek(-decoder.FrameSize * buffer.Length);
                Assert.Equal(0, decoder.ReadSamples(buffer, 0, buffer.Length));
                Assert.All(buffer, sample => Assert.Equal(0f, sample));
                decoder.Seek(44100 * 2);
                decoder.ReadSamples(buffer, 0, buffer.Length);
                // Part-way into the tone, some samples reach past 0.1, so the decoder yields real
                // audio.
                Assert.Contains(buffer, sample => Math.Abs(sample) > 0.1f);

                // The last read, with 100 samples left, leaves silence after them.
                decoder.Seek(decoder.AudioFramesCount * 8 - 400);
                decoder.ReadSamples(buffer, 0, buffer.Length);
                Assert.All(buffer.Skip(100), sample => Assert.Equal(0f, sample));
            }
        }

        [Fact]
        public void SequenceChangedToSevenEighthsGetsASevenBeatPattern()
        {
            Start();
            Do("type Odd");
            Until("tap ic_fab_add", "Sequences: 0");
            Until("tap Unnamed metronome | Sequences: 0", "[button] Markers");
            Until("tap ic_fab_add", "Edit sequence");
            // The dialog's second and third "+" are the beats per bar and the note value.
            TapUntil("+ #2", "Beats per bar\n  7\n");
            TapUntil("+ #3", "Note value\n  8\n");
            TapUntil("OK", "Sequences: 1 |");
            // The pattern has seven digits, each 0 to 3: one per beat of 7/8.
            Assert.Matches(":[0-9]+ 7/8 [0-3]{7} x", Dump("Odd"));
        }

        [Fact]
        public void WavDecoderStartsOnTheFirstSampleAfterTheHeaderAndEndsInSilence()
        {
            var path = Path.Combine(NewFolder(), "track.wav");
            var samples = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // The eight bytes are two 16-bit stereo frames after a real PCM header.
            File.WriteAllBytes(path, AudioDataOperations.CreatePcmDataHeaders(samples.Length, 44100, 16, 2).Concat(samples).ToArray());
            using (var decoder = new WavPcm16BitAudioDecoder(path))
            {
                var buffer = new byte[4];
                decoder.Seek(0);
                decoder.ReadSamples(buffer, 0, buffer.Length);
                // A byte read from position 0 returns the data bytes, none of the header.
                Assert.Equal(samples.Take(4), buffer);

                // Of the second read of three samples, one is left; silence follows it.
                var floats = new float[3];
                decoder.Seek(0);
                decoder.ReadSamples(floats, 0, floats.Length);
                decoder.ReadSamples(floats, 0, floats.Length);
                // The first read takes the little-endian samples 0x0201, 0x0403 and 0x0605. The
                // second gets only 0x0807 (2055), scaled by 32767, followed by two zeros.
                Assert.Equal(new[] { 0x0807 / 32767f, 0f, 0f }, floats);
            }
        }

        /// <summary>
        /// A metronome added to a playlist whose metronomes stand at places 1 and 2, as the sample
        /// playlists' do, goes after them; a plain metronome shows no audio-track settings button.
        /// </summary>
        [Fact]
        public void MetronomeAddedAfterPlacesOneAndTwoGoesLastAndPlainOnesShowNoAudioTrackSettings()
        {
            Start();
            Program.RunOnMainLoop(() =>
            {
                // Positions 1 and 2 are set directly on the inserted metronomes, as the tests' own
                // summary describes.
                var metronomes = new[] { "Plain", "Second" }.Select((name, i) => new Models.MetronomeModel { Name = name, PositionOnPlaylist = i + 1, MetronomeSequences = new(), MetronomeMarkers = new() });
                StaticValues.Database.InsertPlaylistWithMetronomes(new Models.PlaylistModel { Name = "A setlist", TrackCount = 2, Metronomes = metronomes.ToList() });
                return true;
            });
            Until("back", "[row] A setlist");
            Until("tap Edit", "[tap] Plain | Sequences: 0");
            Until("tap Plain | Sequences: 0", "[button] Markers");
            // For a metronome without an audio track, the settings button must be absent.
            Assert.DoesNotContain("ic_settings.png", Screen());

            // Collapsing closes the open metronome so the add button acts on the playlist.
            Until("tap Collapse all", "[button] Markers", false);
            Do("tap ic_fab_add");
            Until(() => Count("Unnamed metronome") > 0);
            var places = Program.RunOnMainLoop(() =>
            {
                var playlist = StaticValues.Database.SelectPlaylists().First(p => p.Name == "A setlist");
                StaticValues.Database.SelectPlaylistMetronomes(playlist);
                return playlist.Metronomes.Select(m => m.PositionOnPlaylist).ToList();
            });
            // Three distinct positions show the new metronome did not take place 1 or 2.
            Assert.Equal(3, places.Distinct().Count());
        }

        private static string MakeMp3()
        {
            var path = Path.Combine(NewFolder(), "tone.mp3");
            // sox writes a three-second 440 Hz sine at half volume, stereo at 44100 Hz, from no
            // input. WaitForExit ensures the file is complete before it is used.
            Process.Start("sox", $"-n -r 44100 -c 2 {path} synth 3 sine 440 vol 0.5").WaitForExit();
            return path;
        }
    }
}
