using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Welrazo.Helpers;
using Welrazo.PracticeLoops.Models;
using Welrazo.ViewModels.PracticeLoops;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// Job 13: practice loops from the program's start against the server stand-in, which serves
    /// its shipped free loop and, from a test folder, a paid one (tier 1) of 150000 bytes.
    /// </summary>
    [Collection("Server")]
    public class PracticeLoopsTests
    {
        static readonly Guid FreeLoopId = Guid.Parse("a3ff1cfd-0bb8-4cf9-8380-0ada0891cfb7");
        static readonly Guid PaidLoopId = Guid.Parse("5b3c1d2e-1111-4a4a-9b9b-000000000001");
        static readonly Guid PaidFileId = Guid.Parse("5b3c1d2e-2222-4a4a-9b9b-000000000002");

        static string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Program.Execute(command);
                Program.Settle();
            }

            return Program.RunOnMainLoop(() => PagePrinter.Read().Text);
        }

        static T Main<T>(Func<T> function) => Program.RunOnMainLoop(function);

        static readonly string Store = Path.Combine(Path.GetTempPath(), "welrazo-loops-store-" + Guid.NewGuid().ToString("N"));

        static readonly Lazy<Task<WebApplication>> Server = new Lazy<Task<WebApplication>>(() => Start(Store));

        /// <summary>
        /// Once for the class: the server on a copy of the shipped loops plus the paid one, and
        /// the app pointed at it (set again by each test, cleared after it).
        /// </summary>
        static async Task<WebApplication> Start(string store)
        {
            string loops = Path.Combine(Path.GetTempPath(), "welrazo-loops-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(loops);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "loops")))
            {
                File.Copy(file, Path.Combine(loops, Path.GetFileName(file)));
            }
            File.WriteAllBytes(Path.Combine(loops, "paid.mp3"), Enumerable.Range(0, 150000).Select(i => (byte)i).ToArray());
            File.WriteAllText(Path.Combine(loops, "paid.json"), "{ \"Id\": \"" + PaidLoopId + "\", \"CreationDate\": \"2024-02-01T00:00:00Z\", \"ShareId\": \"paid\", \"Name\": \"Paid Click\", \"PriceTier\": 1,"
                + " \"MetronomeConfiguration\": { \"MetronomeSequences\": [ { \"Tempo\": 120, \"MeterNumerator\": 4, \"MeterDenominator\": 4, \"BeatPattern\": \"3121\", \"SequencePosition\": 1, \"LoopCount\": 8 } ] },"
                + " \"BinaryFileIds\": [ \"" + PaidFileId + "\" ], \"Tags\": [ { \"Id\": \"d13d7f9a-b1bb-41c9-8255-d7e28c853503\", \"DisplayOrder\": 2, \"Name\": \"4/4\" } ] }");

            WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--loops", loops, "--store", store });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            // A free user: no ad-free time left, so no licence discount.
            string data = Path.Combine(Path.GetTempPath(), "welrazo-loops-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "shared_prefs"));
            File.WriteAllText(Path.Combine(data, "shared_prefs", "com.welrazo_preferences.json"), "{\"RemainingOfflineTimeSeconds\":0}");
            Program.Start(data, null);
            Program.Settle();

            return server;
        }

        [Fact]
        public async Task LoopsAreListedFilteredPreviewedGotForFreeAndBoughtUnpaid()
        {
            string store = Store;
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", (await Server.Value).Urls.First());
            var console = new StringWriter();
            TextWriter output = Console.Out;
            Console.SetOut(console);
            try
            {
                string screen = Run("tap Loops", "wait 3");
                if (screen.Contains("Search and filter"))
                {
                    Run("tap X", "tap Yes");
                }
                screen = Run("wait 1");
                Assert.Contains("[row] Paid Click", screen);
                Assert.Contains("[row] Click 120 | A two-second click bar at 120 BPM, made with sox. | Click, 4/4 | FREE", screen);

                screen = Run("tap ic_filter.png", "wait 1", "tap Click: off", "tap X", "wait 2");
                Assert.DoesNotContain("Paid Click", screen);
                Run("tap ic_filter.png", "wait 1", "tap Click: on", "tap X", "wait 2");

                int wavs = Host.AudioTrackFiles.Count;
                Run("tap Click 120", "wait 2", "tap ic_play.png", "wait 3");
                Assert.True(new FileInfo(Host.AudioTrackFiles.Skip(wavs).First()).Length > 44100 * 8);

                Run("tap Share");
                Run("tap Download for free", "wait 1", "tap Sample playlist - simple metronomes", "tap OK", "wait 1", "tap Yes", "wait 5", "tap No");
                Assert.Contains("https://loops.example/click120", console.ToString());
                Assert.Contains("The loop has been added", console.ToString());
                var loop = Main(() => StaticValues.Database.SelectAllMetronomes().Single(m => m.Name == "Click 120"));
                Assert.True(File.Exists(Path.Combine(Host.DataFolder, "Documents", loop.AudioTrackFullPath)));
                Assert.Equal(120, Main(() =>
                {
                    StaticValues.Database.SelectMetronomeSequences(loop);
                    return loop.MetronomeSequences.Single().Tempo;
                }));
                string events = File.ReadAllText(Path.Combine(store, "store.json"));
                Assert.Contains("\"InteractionType\": 1", events);
                Assert.Contains("\"InteractionType\": 3", events);

                Run("tap X", "tap Paid Click", "wait 2", "tap Buy for", "wait 1", "tap Yes", "wait 1", "tap Sample playlist - simple metronomes", "tap OK", "wait 1", "tap Yes");
                Run("wait 3");
                Assert.Contains("The purchase failed. No payment was taken.", console.ToString());
                Assert.Contains("[button] Buy for 300 CP", Run("tap Ok"));
                Assert.Null(await DependencyResolver.LocalGetPracticeLoopsPurchasesRepository().SelectPracticeLoopsPurchaseAsync(PaidLoopId));
            }
            finally
            {
                Console.SetOut(output);
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }
        [Fact]
        public async Task LoopsApiRetriesOnceAfter401AndDownloadsIn64KiBChunks()
        {
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", (await Server.Value).Urls.First());
            try
            {
                var tokens = DependencyResolver.LocalGetWelrazoLoopsApiEncryptedJwtTokenStorageProvider();
                tokens.JwtToken = string.Empty;
                var loops = DependencyResolver.LocalGetWelrazoLoopsApiManager();

                Assert.Equal(300, (await loops.GetPriceTiersInfoAsync()).Single(tier => tier.PriceTier == 1).WelrazoPointsPrice);
                Assert.False(string.IsNullOrEmpty(tokens.JwtToken));

                var progress = new List<long>();
                var target = new MemoryStream();
                Assert.True(await loops.DownloadLoopBinaryFileAsync(target, PaidFileId, 150000, p => progress.Add(p.DownloadedBytes)));
                Assert.Equal(new long[] { 65536, 131072, 150000 }, progress);
                Assert.Equal(Enumerable.Range(0, 150000).Select(i => (byte)i), target.ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }

        /// <summary>
        /// A discount (Basic, Time, Ultimate) prices a loop one tier lower; all loops available (Pro)
        /// makes it free; an owned loop needs no price.
        /// </summary>
        [Theory]
        [InlineData(2, false, false, false, "p2", true)]
        [InlineData(2, true, false, false, "p1", false)]
        [InlineData(1, true, false, true, null, false)]
        [InlineData(2, false, true, true, null, false)]
        public async Task PriceTierFollowsTheLicence(byte tier, bool discounted, bool allAvailable, bool free, string price, bool bonus)
        {
            await Server.Value;
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            var tiers = new Dictionary<byte, PriceTierInfoDetails>
            {
                [0] = new PriceTierInfoDetails { PriceTier = 0 },
                [1] = new PriceTierInfoDetails { PriceTier = 1, LocalizedPrice = "p1" },
                [2] = new PriceTierInfoDetails { PriceTier = 2, LocalizedPrice = "p2" }
            };
            var dialog = new PurchaseLoopDialogViewModel(null, null, null, null);
            var header = new LoopsBrowserHeaderViewModel(PaidLoopId, "paid", "Paid", null, TimeSpan.Zero, 120, null, null, tier, null, null, 300, 3600);

            await dialog.SetupDialogAsync(header, tiers, discounted, allAvailable);

            Assert.Equal((free, price, bonus), (dialog.IsFreeOfCharge, dialog.LocalizedPriceWithDiscount, dialog.IsBonusInfoTextVisible));
        }
    }
}
