using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// Jobs 17 (recording while practising, recording settings) and 18 (browsing recordings),
    /// from the program's start on the stand-in's camera and recorder.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class RecordingTests
    {
        private static string Run(string command)
        {
            Program.Execute(command);
            Program.Settle();
            return Program.RunOnMainLoop(() => PagePrinter.Read().Text);
        }

        // One data folder for the class: a start on a new folder pauses the last app on it.
        private static readonly string Data = Path.Combine(Path.GetTempPath(), "welrazo-rec-" + Guid.NewGuid().ToString("N"));

        private static string Start()
        {
            var data = Data;
            var isNew = !Directory.Exists(data);
            Program.Start(data, null);
            Program.Settle();
            if (isNew)
            {
                // The app's schema is made once per process; a new data folder needs it too, and
                // the next start then scans the cameras into it.
                new Welrazo.Database.DatabaseManager();
                StaticValues.Settings.IsDeviceCameraSetupScanned = false;
                Program.Start(data, null);
                Program.Settle();
            }
            return data;
        }

        private static string[] Files(string data, string folder)
        {
            var path = Path.Combine(data, "external", folder, "Welrazo");
            return Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).ToArray() : new string[0];
        }

        [Fact]
        public void SettingsShowTheScannedCameraWithItsBestSizeChosenAndStoreAChange()
        {
            Start();
            var tab = Program.RunOnMainLoop(() => new RecordingBasicSettingsTabViewModel());
            Program.RunOnMainLoop(() => { tab.OnViewPageAppeared(); return true; });
            Run("wait 1");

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
            Run("tap Practice mode");
            Run("wait 1");
            Run("tap ic_play_big.png");
            Run("tap button_record_overlay.png");
            Run("wait 2");
            Run("tap button_record_overlay.png");

            Assert.Equal(videos + 1, Files(data, "DCIM").Length);
            Assert.Contains(Files(data, "DCIM"), f => System.Text.RegularExpressions.Regex.IsMatch(f, @"^Welrazo_Welrazo_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.mp4$"));

            StaticValues.Settings.IsRecordingAudioOnly = true;
            Run("tap [menu]");
            Run("wait 1");
            Run("tap Camera:");
            Run("wait 1");
            Run("tap button_record_overlay.png");
            Run("wait 1");
            Run("tap button_record_overlay.png");
            Run("tap ic_stop_big.png");

            Assert.Equal(audios + 1, Files(data, "Music").Length);
            Assert.All(Files(data, "Music"), f => Assert.EndsWith(".aac", f));
            Assert.Equal(videos + 1, Files(data, "DCIM").Length);
        }

        [Fact]
        public void RecordingsListPlaysSharesAndDeletesOnlyAfterYes()
        {
            var data = Start();
            var folder = Path.Combine(data, "external", "DCIM", "Welrazo");
            foreach (var media in new[] { folder, Path.Combine(data, "external", "Music", "Welrazo") }.Where(Directory.Exists))
            {
                Directory.Delete(media, true);
            }
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Welrazo_Take_2024-03-05_14-07-09.mp4"), new byte[0]);

            Run("tap [menu]");
            Run("wait 1");
            Run("tap Recordings");
            Assert.Contains("[row] Welrazo_Take_2024-03-05_14-07-09.mp4", Run("wait 1"));

            Run("tap Welrazo_Take");
            Run("wait 1");
            var player = Run("tap MediaPlayerView");
            Assert.Contains("00:00", player);
            Assert.Contains("[button] ic_delete.png", player);
            Run("back");
            Run("wait 1");

            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Run("tap Share");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("type=video/mp4", output.ToString());

            var take = Path.Combine(folder, "Welrazo_Take_2024-03-05_14-07-09.mp4");
            Run("tap Remove");
            Run("tap No");
            Assert.True(File.Exists(take));
            Run("tap Remove");
            Assert.DoesNotContain("[row] Welrazo_Take", Run("tap Yes"));
            Assert.False(File.Exists(take));
        }
    }
}
