using System;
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
using Welrazo.WelrazoCloud.Enums;
using Xunit;

namespace Welrazo.Tests
{
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection
    {
    }

    /// <summary>
    /// Jobs 12 and 16 (launch parameters, cloud backup and account, exception logs) from the
    /// program's start against the server stand-in run in-process.
    /// </summary>
    [Collection("Server")]
    public class CloudJobsTests
    {
        static readonly Guid PromoCodeId = Guid.Parse("5d1f3c3e-8b0a-4f4e-9d55-2f7d7c1b9a01");

        /// <summary>
        /// One data folder for the class, seeded with the settings of the one in use: the running
        /// activity reads them while it pauses for the next start.
        /// </summary>
        static readonly string DataFolder = CreateDataFolder();

        static string CreateDataFolder()
        {
            string folder = NewFolder(), prefs = Path.Combine(Android.StandIn.Host.DataFolder, "shared_prefs");
            Directory.CreateDirectory(Path.Combine(folder, "shared_prefs"));
            foreach (var file in Directory.Exists(prefs) ? Directory.GetFiles(prefs) : new string[0])
            {
                File.Copy(file, Path.Combine(folder, "shared_prefs", Path.GetFileName(file)));
            }

            return folder;
        }

        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welrazo-cloud-" + Guid.NewGuid().ToString("N"))).FullName;

        static string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Program.Execute(command);
                Program.Settle();
            }

            return Program.RunOnMainLoop(() => PagePrinter.Read().Text);
        }

        static string Encrypted(string text) => Uri.EscapeDataString(Convert.ToBase64String(DependencyResolver.LocalGetAesManager().Encrypt(text)));

        static string Store(string storeFolder) => File.ReadAllText(Path.Combine(storeFolder, "store.json")).Replace("\r", "");

        static async Task<WebApplication> Start(string storeFolder, string link)
        {
            WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", storeFolder });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            Program.Start(DataFolder, link);
            Program.Settle();
            Run("wait 1");
            return server;
        }

        [Fact]
        public async Task LoginLinkThenPlaylistsGoUpComeBackAchievementsSyncAndTheAccountIsDeleted()
        {
            string store = NewFolder();
            await using var server = await Start(store, "welrazo://login?token=" + Encrypted("alice") + "&email=alice@example.com");
            try
            {
                Assert.Equal("alice@example.com", DependencyResolver.LocalGetWelrazoCloudManager().WelrazoCloudLoggedUserEmail);

                Run("tap Playlists", "tap ic_cloud_sync.png", "wait 2", "tap Upload", "wait 1", "tap Yes", "wait 2", "tap Ok");
                Assert.Contains("Sample playlist - complex metronomes", Store(store));
                int count = Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Count);
                Run("tap Remove", "tap Yes");
                Assert.Equal(count - 1, Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Count));
                Run("tap ic_cloud_sync.png", "wait 2", "tap Download", "wait 1", "tap Yes", "wait 2", "tap Ok");
                Assert.Equal(count, Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Count));

                await DependencyResolver.LocalGetAchievementsRepository().InsertAchievementEntry(new AchievementEntry { Key = "Warmup", CurrentLevel = 2 });
                Run("tap [menu]", "tap Welrazo Cloud", "wait 2", "tap Synchronize", "wait 2", "tap Ok");
                Assert.Contains("Warmup", Store(store));
                Assert.Equal(2, (await DependencyResolver.LocalGetAchievementsRepository().SelectAchievementEntry("Warmup")).CurrentLevel);

                Run("tap Delete account", "tap Yes", "wait 1");
                Assert.Contains("\"Users\": {}", Store(store));
                Assert.False(DependencyResolver.LocalGetWelrazoCloudManager().IsUserLoggedToTheWelrazoCloud);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }

        [Fact]
        public async Task PromoCodeLinkRedeemsACodeTheServerHolds()
        {
            string store = NewFolder();
            File.WriteAllText(Path.Combine(store, "store.json"), "{\"PromoCodes\":[{\"Id\":\"" + PromoCodeId + "\",\"RewardType\":"
                + (int)PromoCodeRewardType.WelrazoPoints + ",\"Value\":50,\"VendorName\":\"Shop\",\"VendorMessage\":\"50 points\"}]}");
            int points = DependencyResolver.LocalGetWelrazoPointsManager().GetCurrentWelrazoPointsAmount();
            await using var server = await Start(store, "welrazo://promo?promoCodeId=" + Encrypted(PromoCodeId.ToString()));
            try
            {
                Run("wait 3", "tap Yes", "wait 1");
                Assert.Equal(points + 50, DependencyResolver.LocalGetWelrazoPointsManager().GetCurrentWelrazoPointsAmount());
                Assert.Contains("\"PromoCodeId\": \"" + PromoCodeId, Store(store));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }

        [Fact]
        public void PlaylistFileGivenAtStartIsImported()
        {
            var playlist = new ExportPlaylistModel { Name = "From file", Metronomes = new System.Collections.Generic.List<ExportMetronomeModel>() };
            var file = Path.Combine(NewFolder(), "shared.ctp");
            File.WriteAllBytes(file, DependencyResolver.LocalGetAesManager().Encrypt(StaticHelpers.SerializeObject(playlist)));

            Program.Start(DataFolder, file);
            Program.Settle();

            Assert.Contains("From file", Run("wait 2"));
        }

        [Fact]
        public async Task StoredExceptionLogsAreSentAtStartAndRemoved()
        {
            string store = NewFolder();
            Program.Start(DataFolder, null);
            Program.Settle();
            await new InvalidOperationException("stored").LogException("CloudJobsTest");

            await using var server = await Start(store, null);
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);

            Assert.Contains("CloudJobsTest", Store(store));
            Assert.DoesNotContain("CloudJobsTest", File.ReadAllText(Path.Combine(DataFolder, "Documents", "exceptions.json")));
        }

        [Fact]
        public void BackupMappingKeepsPlaylistsMetronomesSequencesAndMarkersBothWays()
        {
            Program.Start(DataFolder, null);
            Program.Settle();
            var mapper = DependencyResolver.LocalGetBidirectionalWelrazoDataToDtoMapper();
            var stored = Program.RunOnMainLoop(() => DependencyResolver.LocalGetWelrazoCloudManager().DeepReadDatabasePlaylists());

            var restored = mapper.DeepMapDTOToLocal(mapper.DeepMapLocalToDTO(stored).WelrazoPlaylistsData);

            Assert.Equal(stored.Select(p => p.Name), restored.Select(p => p.Name));
            var before = stored.SelectMany(p => p.Metronomes).ToList();
            var after = restored.SelectMany(p => p.Metronomes).ToList();
            Assert.Equal(before.Select(m => (m.Name, m.PositionOnPlaylist)), after.Select(m => (m.Name, m.PositionOnPlaylist)));
            Assert.Equal(before.SelectMany(m => m.MetronomeSequences).Select(q => (q.Tempo, q.MeterNumerator, q.MeterDenominator, q.BeatPattern, q.SequencePosition)),
                after.SelectMany(m => m.MetronomeSequences).Select(q => (q.Tempo, q.MeterNumerator, q.MeterDenominator, q.BeatPattern, q.SequencePosition)));
            Assert.Equal(before.SelectMany(m => m.MetronomeMarkers).Select(k => (k.BarNumber, k.Name)), after.SelectMany(m => m.MetronomeMarkers).Select(k => (k.BarNumber, k.Name)));
        }

        /// <summary>
        /// 401 (no login) asks for the portal; a stopped server is a failed connection, not a crash.
        /// </summary>
        [Theory]
        [InlineData(true, CloudConnectionStatus.MissingWelrazoCloudAccountOrTokenExpired)]
        [InlineData(false, CloudConnectionStatus.ConnectionFailed)]
        public async Task ConnectionStatusFollowsTheServersAnswer(bool isServerRunning, CloudConnectionStatus expected)
        {
            await using WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            if (!isServerRunning)
            {
                await server.StopAsync();
            }

            try
            {
                DependencyResolver.LocalGetWelrazoCloudManager().PersistLoggedUserData(null, null);
                Assert.Equal(expected, await DependencyResolver.LocalGetWelrazoCloudManager().TryConnect());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }
    }
}
