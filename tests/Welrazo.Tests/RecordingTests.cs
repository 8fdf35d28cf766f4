using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Recording while practising, recording settings and browsing recordings, from the
    /// program's start on the stand-in's camera and recorder.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class RecordingTests
    {
        // One data folder for the class: a start on a new folder pauses the last app on it.
        private static readonly string Data = Path.Combine(Path.GetTempPath(), "welrazo-rec-" + Guid.NewGuid().ToString("N"));

        private static string Start()
        {
            var isNew = !Directory.Exists(Data);
            StartOn(Data);
            if (isNew)
            {
                // The app's schema is made once per process; a new data folder needs it too, and
                // the next start then scans the cameras into it.
                new Welrazo.Database.DatabaseManager();
                StaticValues.Settings.IsDeviceCameraSetupScanned = false;
                StartOn(Data);
            }
            return Data;
        }

        private static string[] Files(string data, string folder)
        {
            var path = Path.Combine(data, "external", folder, "Welrazo");
            return Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).ToArray() : new string[0];
        }

        /// <summary>
        /// Starts the metronome on the practice page and records for two seconds; returns the
        /// new file's name.
        /// </summary>
        private static string Record(string data, string folder)
        {
            var before = Files(data, folder);
            Until("tap Practice mode", "[page] Practice mode");
            if (!Shows("ic_stop_big.png"))
            {
                Until("tap ic_play_big.png", "ic_stop_big.png");
            }
            Run("tap button_record_overlay.png");
            Until(() => Files(data, folder).Length == before.Length + 1);
            Run("wait 2");
            Run("tap button_record_overlay.png");
            return Files(data, folder).Except(before).Single();
        }

        [Fact]
        public void SettingsShowTheScannedCameraWithItsBestSizeChosenAndStoreAChange()
        {
            Start();
            var tab = Program.RunOnMainLoop(() => new RecordingBasicSettingsTabViewModel());
            Program.RunOnMainLoop(() => { tab.OnViewPageAppeared(); return true; });
            Until(() => Program.RunOnMainLoop(() => tab.SelectedRecordingSettings != null));

            Assert.Equal("Back camera #1", tab.DeviceCameras.Single().ToString());
            Assert.Contains("1280 x 720 (30 FPS)", tab.PossibleRecordingSettings.Select(p => p.ToString()));
            // The scan's default is the camera's best profile.
            Assert.Equal("1920 x 1080 (30 FPS)", tab.SelectedRecordingSettings.ToString());

            Program.RunOnMainLoop(() => tab.SelectedRecordingSettings = tab.PossibleRecordingSettings.Single(p => p.Width == 1280));
            Program.RunOnMainLoop(() => tab.SelectedRecordingFormat = tab.RecordingFormats[1]);
            Assert.Equal(720, StaticValues.Settings.RecordingSettings.CameraParams.Height);
            Assert.True(StaticValues.Settings.IsRecordingAudioOnly);
        }

        [Fact]
        public void RecordingWhilePlayingLeavesAVideoThenAnAudioOnlyFileNamedAfterThePage()
        {
            var data = Start();
            var videos = Files(data, "DCIM").Length;
            var audios = Files(data, "Music").Length;
            StaticValues.Settings.IsRecordingAudioOnly = false;
            StaticValues.Settings.IsRecordingEnabled = true;

            var video = Record(data, "DCIM");
            Assert.Matches(@"^Welrazo_Welrazo_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.mp4$", video);

            StaticValues.Settings.IsRecordingAudioOnly = true;
            Until("tap [menu]", "Camera:");
            Run("tap Camera:");
            var audio = Record(data, "Music");
            Run("tap ic_stop_big.png");

            Assert.EndsWith(".aac", audio);
            Assert.Equal(audios + 1, Files(data, "Music").Length);
            Assert.Equal(videos + 1, Files(data, "DCIM").Length);
        }

        [Fact]
        public void RecordingsListPlaysSharesAndDeletesOnlyAfterYes()
        {
            var data = Start();
            foreach (var media in new[] { "DCIM", "Music" }.Select(f => Path.Combine(data, "external", f, "Welrazo")).Where(Directory.Exists))
            {
                Directory.Delete(media, true);
            }
            StaticValues.Settings.IsRecordingAudioOnly = true;
            StaticValues.Settings.IsRecordingEnabled = true;
            var take = Record(data, "Music");
            Run("tap ic_stop_big.png");

            Until("tap [menu]", "Recordings");
            Until("tap Recordings", "[row] " + take);
            Until("tap " + take, "[view] MediaPlayerView");
            Run("tap MediaPlayerView");
            // The player shows the take's length (two seconds and more) from the recorded file.
            Until(() => Regex.IsMatch(Screen(), @"\b00:0[2-9]\b"));
            // Rewound, stopped and slid to a second, the player goes on from there.
            Do("tap ic_rewind.png");
            if (Shows("ic_stop.png"))
            {
                Do("tap ic_stop.png");
            }
            Do("slide [slider] 1", "tap ic_play.png");
            Assert.Contains("[slider] : 1", Run("wait 0.3"));
            Assert.Contains("[button] ic_delete.png", Run("wait 0"));
            // Slid back while it plays, the take still ends: back at the start with the play icon.
            Assert.Contains("[slider] : 0", Until("slide [slider] 0", "ic_play.png"));
            Until("back", "[row] " + take);

            Assert.Contains("type=audio/aac", Run("tap Share"));

            var file = Path.Combine(data, "external", "Music", "Welrazo", take);
            Run("tap Remove");
            Run("tap No");
            Assert.True(File.Exists(file));
            Run("tap Remove");
            Until("tap Yes", "[row] " + take, false);
            Assert.False(File.Exists(file));
        }
    }
}
