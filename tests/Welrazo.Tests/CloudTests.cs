/*
 * Drives the running app end to end through HostSteps against an in-process WelrazoServer that
 * keeps its data in a temporary store folder. The app finds the server through the
 * WELRAZO_SERVER_URL environment variable, which Serve sets once the server has bound its port.
 * Each test starts the server, launches the app on the process data folder with a login, promo or
 * file link, and taps through the questions and dialogs. It then checks both the app's own state
 * and the server's store.json. Dispose clears the variable after each test, and the shared
 * collection keeps these tests from running beside the other class that uses the variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using ApiClient.DTO.Enums;
using Microsoft.AspNetCore.Builder;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.PracticeCharts.Models;
using Welrazo.WelrazoCloud;
using Welrazo.WelrazoCloud.Enums;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running at the same time as any other,
    /// since the environment variable and the app are shared by the whole process.
    /// </summary>
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection
    {
    }

    /// <summary>
    /// Launch parameters, cloud and exception logs against the in-process server stand-in.
    /// </summary>
    [Collection("Server")]
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// The text of the dialog the app shows when the server cannot be reached, used by every
        /// failure check.
        /// </summary>
        const string Failed = "Could not connect to Welrazo Cloud";

        /// <summary>
        /// A fixed id, so that the promo link and the store seeded by the promo test name the same
        /// code.
        /// </summary>
        static readonly Guid PromoCodeId = Guid.Parse("5d1f3c3e-8b0a-4f4e-9d55-2f7d7c1b9a01");

        /// <summary>
        /// The folder name is made unique by a GUID in "N" form, and the folder is created at once
        /// so the server or a written file can use it.
        /// </summary>
        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welrazo-cloud-" + Guid.NewGuid().ToString("N"))).FullName;

        static void StartWithFile(string name, object model)
        {
            var file = Path.Combine(NewFolder(), name);
            // The model is serialized and encrypted with the app's own AES manager before the app
            // is started on the file, as a shared file would reach it.
            File.WriteAllBytes(file, DependencyResolver.LocalGetAesManager().Encrypt(StaticHelpers.SerializeObject(model)));
            StartOnProcessFolder(file);
        }

        /// <summary>
        /// Encrypted bytes become Base64 and are then percent-escaped, since Base64 can contain
        /// "+", "/" and "=", which have meanings in a query string.
        /// </summary>
        static string Encrypted(string text) => Uri.EscapeDataString(Convert.ToBase64String(DependencyResolver.LocalGetAesManager().Encrypt(text)));

        /// <summary>
        /// Carriage returns are removed so checks on the JSON text do not depend on the line
        /// endings the server wrote.
        /// </summary>
        static string Store(string storeFolder) => File.ReadAllText(Path.Combine(storeFolder, "store.json")).Replace("\r", "");

        static string LoginLink => "welrazo://login?token=" + Encrypted("alice") + "&email=alice@example.com";

        static string PromoLink => "welrazo://promo?promoCodeId=" + Encrypted(PromoCodeId.ToString());

        /// <summary>
        /// Port 0 lets the system pick a free port, and the chosen address is only known from
        /// server.Urls after StartAsync. That is why the variable is set last.
        /// </summary>
        static async Task<WebApplication> Serve(string storeFolder, string url = "http://127.0.0.1:0")
        {
            WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", url, "--store", storeFolder });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            return server;
        }

        static async Task<WebApplication> Start(string storeFolder, string link)
        {
            WebApplication server = await Serve(storeFolder);
            // The app starts only once the server is up, so the link it handles can reach the
            // server; "wait 1" then lets it run.
            StartOnProcessFolder(link);
            Do("wait 1");
            return server;
        }

        static IWelrazoCloudManager Cloud => DependencyResolver.LocalGetWelrazoCloudManager();

        static int Points() => DependencyResolver.LocalGetWelrazoPointsManager().GetCurrentWelrazoPointsAmount();

        /// <summary>
        /// Database reads go through the main loop, like every StaticValues.Database access in
        /// these tests.
        /// </summary>
        static int PlaylistsCount() => Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Count);

        // Runs the command, taps Yes in the question it brings, then Ok in the dialog showing the text.
        static void Confirm(string command, string text)
        {
            // Until runs the command and waits for the Yes button of the question it opens.
            Until(command, "[button] Yes");
            Until("tap Yes", text);
            Do("tap Ok");
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the variable is
        /// cleared after every test.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);

        [Fact]
        public async Task LoginLinkThenPlaylistsGoUpComeBackAchievementsSyncAndTheAccountIsDeleted()
        {
            string store = NewFolder();
            // "await using" stops the server when the test ends.
            await using var server = await Start(store, LoginLink);
            Assert.Equal("alice@example.com", Cloud.WelrazoCloudLoggedUserEmail);

            Do("tap Playlists");
            Until("tap ic_cloud_sync.png", "[button] Upload");
            Confirm("tap Upload", "uploaded to Welrazo Cloud");
            // The sample playlist's name in store.json shows that the upload reached the server.
            Assert.Contains("Sample playlist - complex metronomes", Store(store));
            int count = PlaylistsCount();
            // One playlist is removed locally, so that the download must bring the count back to
            // what it was before.
            Do("tap Remove", "tap Yes");
            Assert.Equal(count - 1, PlaylistsCount());
            Until("tap ic_cloud_sync.png", "[button] Download");
            Confirm("tap Download", "downloaded from Welrazo Cloud");
            Assert.Equal(count, PlaylistsCount());

            var achievements = DependencyResolver.LocalGetAchievementsRepository();
            // This achievement exists only locally, so finding it in the store and still at level
            // 2 after Synchronize shows the sync went both ways.
            await achievements.InsertAchievementEntry(new AchievementEntry { Key = "Warmup", CurrentLevel = 2 });
            Do("tap [menu]");
            Until("tap Welrazo Cloud", "[button] Delete account");
            Until("tap Synchronize", "achievements have been synchronized");
            Do("tap Ok");
            Assert.Contains("Warmup", Store(store));
            Assert.Equal(2, (await achievements.SelectAchievementEntry("Warmup")).CurrentLevel);

            Confirm("tap Delete account", "Success");
            // After the account is deleted the store holds an empty Users object.
            Assert.Contains("\"Users\": {}", Store(store));
            Assert.False(Cloud.IsUserLoggedToTheWelrazoCloud);
        }

        /// <summary>
        /// The server stops with a dialog or page open, or before a link: each shows an error.
        /// </summary>
        [Fact]
        public async Task WithTheServerStoppedEachJobReportsFailure()
        {
            string store = NewFolder(), url;
            // Disposing the server at the end of this block leaves the Welrazo Cloud page open
            // with nothing listening at url.
            await using (var server = await Start(store, LoginLink))
            {
                url = server.Urls.First();
                Do("tap [menu]");
                Until("tap Welrazo Cloud", "[button] Delete account");
            }

            Confirm("tap Delete account", Failed);
            Until("tap Synchronize charts", Failed);
            // The chart sync's failure brings a second dialog; Ok is tapped again until it shows,
            // because a tap on a dialog still opening is lost.
            TapUntil("Ok", "Please check your internet connection");
            Until("tap Ok", "[page] Welrazo Cloud", false);

            // For each job a server runs at the same url only until the sync dialog has finished
            // connecting. It is stopped before the job is tapped, so the job itself fails.
            foreach (var job in new[] { "Upload", "Download" })
            {
                await using (await Serve(store, url))
                {
                    Do("tap Playlists");
                    Until("tap ic_cloud_sync.png", "[button] " + job);
                    // The dialog opens connecting to the server, modal until connected.
                    Until("wait 0.1", "Connecting...", false);
                }

                Until("tap " + job, Failed);
                Do("tap Ok");
            }

            // With no server at all, the promo link shows the connection message.
            StartOnProcessFolder(PromoLink);
            Until("wait 0.1", "Please check your internet connection");
            Do("tap Ok");
        }

        // Ad-free time is granted while the metronome page's ad-free timer runs: the timer takes it.
        [Theory]
        [InlineData(PromoCodeRewardType.WelrazoPoints, 50)]
        [InlineData(PromoCodeRewardType.AdFreeTime, 3600)]
        public async Task PromoCodeLinkRedeemsACodeTheServerHolds(PromoCodeRewardType rewardType, int value)
        {
            string store = NewFolder();
            // Seeds the store with one promo code; the reward type is written as its number.
            File.WriteAllText(Path.Combine(store, "store.json"), "{\"PromoCodes\":[{\"Id\":\"" + PromoCodeId + "\",\"RewardType\":"
                + (int)rewardType + ",\"Value\":" + value + ",\"VendorName\":\"Shop\",\"VendorMessage\":\"A reward\"}]}");
            await using var server = await Start(store, PromoLink);
            int points = Points();
            // Baselines, read before the link is redeemed.
            int seconds = StaticValues.Settings.RemainingOfflineTimeSeconds;

            // The confirmation question carries the vendor's message.
            Assert.Contains("A reward", Until("wait 0.1", "[button] Yes"));
            Confirm("wait 0.1", "Success");
            Do("wait 2");
            // Worked cases: WelrazoPoints 50 gives adFree 0, so points rise by 50 and offline
            // seconds change by -10 to 0. AdFreeTime 3600 leaves points unchanged and raises the
            // seconds by 3590 to 3600, because the running timer takes some of them.
            int adFree = rewardType == PromoCodeRewardType.AdFreeTime ? value : 0;
            Assert.Equal(points + value - adFree, Points());
            Assert.InRange(StaticValues.Settings.RemainingOfflineTimeSeconds - seconds, adFree - 10, adFree);
            // The server records the redemption under the code's id.
            Assert.Contains("\"PromoCodeId\": \"" + PromoCodeId, Store(store));
        }

        [Fact]
        public void FilesGivenAtStartAreImported()
        {
            // A .ctp playlist file is imported directly and shows as a row.
            StartWithFile("shared.ctp", new ExportPlaylistModel { Name = "From file", Metronomes = new List<ExportMetronomeModel>() });
            Until("wait 0.1", "[row] From file");

            StartWithFile("shared.ctm", new ExportMetronomeModel
            {
                Name = "Metronome from file",
                MetronomeSequences = new List<ExportMetronomeSequenceModel> { new() { Tempo = 97, MeterNumerator = 3, MeterDenominator = 4, BeatPattern = "311" } }
            });
            Until("wait 0.1", "Import metronome");

            // A tap on a dialog still opening is lost: tapped again.
            MetronomeModel imported = null;
            // Choosing the playlist and OK are repeated until the database holds the imported
            // metronome.
            Until(() =>
            {
                if (Shows("Import metronome"))
                {
                    Do("tap Sample playlist - simple metronomes", "tap OK", "wait 0.2");
                }
                return (imported = Program.RunOnMainLoop(() => StaticValues.Database.SelectAllMetronomes().SingleOrDefault(m => m.Name == "Metronome from file"))) != null;
            });
            // The metronome lands in the chosen playlist, with the tempo of the file's single
            // sequence.
            Assert.Equal(("Sample playlist - simple metronomes", 97), Program.RunOnMainLoop(() =>
            {
                // The sequences are selected into the imported metronome before its Tempo is read.
                StaticValues.Database.SelectMetronomeSequences(imported);
                return (StaticValues.Database.SelectPlaylist(imported.PlaylistId).Name, imported.MetronomeSequences.Single().Tempo);
            }));
        }

        [Fact]
        public async Task StoredLogsAreSentAtStartAndWithoutLoginTheServerAsksForTheAccount()
        {
            string store = NewFolder();
            // The app starts with no server, so the exception is logged locally.
            StartOnProcessFolder();
            await new InvalidOperationException("stored").LogException("CloudTests");

            // Starting the server and the app with no link is enough for the stored logs to be
            // sent.
            await using var server = await Start(store, null);

            Assert.Contains("CloudTests", Store(store));
            // Once sent, the entry no longer appears in the local exceptions.json.
            Assert.DoesNotContain("CloudTests", File.ReadAllText(Path.Combine(Android.StandIn.Host.DataFolder, "Documents", "exceptions.json")));
            // Clearing the stored user means TryConnect has no account or token to use.
            Cloud.PersistLoggedUserData(null, null);
            Assert.Equal(CloudConnectionStatus.MissingWelrazoCloudAccountOrTokenExpired, await Cloud.TryConnect());
        }

        /// <summary>
        /// Projects playlists to tuples of names, positions, sequence fields and markers, then
        /// serializes them. Two lists thus compare by this content alone, ignoring ids and every
        /// other field.
        /// </summary>
        static string Shape(List<PlaylistModel> playlists) => StaticHelpers.SerializeObject(playlists.Select(p => (p.Name, p.Metronomes.Select(m => (m.Name, m.PositionOnPlaylist,
            m.MetronomeSequences.Select(q => (q.Tempo, q.MeterNumerator, q.MeterDenominator, q.BeatPattern, q.SequencePosition)), m.MetronomeMarkers.Select(k => (k.BarNumber, k.Name)))))));

        [Fact]
        public void BackupMappingKeepsPlaylistsMetronomesSequencesAndMarkersBothWays()
        {
            StartOnProcessFolder();
            var mapper = DependencyResolver.LocalGetBidirectionalWelrazoDataToDtoMapper();
            var stored = Program.RunOnMainLoop(() => Cloud.DeepReadDatabasePlaylists());

            // Round trip from local models to the DTO and back.
            var restored = mapper.DeepMapDTOToLocal(mapper.DeepMapLocalToDTO(stored).WelrazoPlaylistsData);

            Assert.Equal(Shape(stored), Shape(restored));
        }
    }
}
