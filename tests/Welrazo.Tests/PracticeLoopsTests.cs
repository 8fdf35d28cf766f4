/*
 * Drives the practice-loops tab end to end against a local server built from the shipped loops
 * plus two generated tier-1 loops, Paid Click and Pro Click. The server, its store folder and the
 * app's data folder are created once for the class through the lazy Server start. Each fact runs
 * inside Served, which points the app at that server and clears the URL afterwards. The tests
 * cover several paths: listing, filtering, previewing, free adds and a failed purchase for a free
 * user; a Pro subscriber getting a paid loop free; sign-in from a loop; the loops API's token
 * retry and chunked download; and pricing in the purchase dialog for each licence case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Services;
using Shared.Billing.Abstractions;
using Welrazo.Helpers;
using Welrazo.Licensing.Features;
using Welrazo.PracticeLoops.Models;
using Welrazo.ViewModels.PracticeLoops;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Practice loops from the program's start against the server stand-in, which serves
    /// its shipped free loop and, from a test folder, a paid one (tier 1) of 150000 bytes.
    /// </summary>
    [Collection("Server")]
    public class PracticeLoopsTests
    {
        /// <summary>
        /// Fixed ids, so the chunked download test can ask for PaidFileId and the ownership test
        /// can find ProLoopId in the server's store file.
        /// </summary>
        static readonly Guid PaidLoopId = Guid.Parse("5b3c1d2e-1111-4a4a-9b9b-000000000001");
        static readonly Guid PaidFileId = Guid.Parse("5b3c1d2e-2222-4a4a-9b9b-000000000002");
        static readonly Guid ProLoopId = Guid.Parse("5b3c1d2e-3333-4a4a-9b9b-000000000003");
        const string Playlist = "Sample playlist - simple metronomes";
        /// <summary>
        /// The app's data folder, shared by Start and every Restart so all tests in the class run
        /// on the same app data.
        /// </summary>
        static readonly string Data = Path.Combine(Path.GetTempPath(), "welrazo-loops-data-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Tab 3 loaded (it shows the last visit's rows while loading), past its first tutorial.
        /// </summary>
        static void OpenLoops()
        {
            Until("tap Loops", "[page] Loops");
            // The rows seen while loading can come from the last visit, so the test also waits
            // until the view model stops loading before it trusts the Click 120 row.
            Until(() => !ViewModelFactory.GetViewModel<PracticeLoopsBrowserViewModel>().IsLoading && Shows("[row] Click 120"));
            // The first-visit tutorial covers the tab; it is closed through the X and its
            // confirmation so the later taps reach the list.
            if (Shows("Search and filter"))
            {
                Until("tap X", "[dialog] Are you sure?");
                Until("tap Yes", "Search and filter", false);
            }
        }

        /// <summary>
        /// Starts again off tab 3: a start sends the shown tab no Disappearing, so its dialogs
        /// would stay on the old page.
        /// </summary>
        static void Restart(string link)
        {
            // Switching to the Metronome tab first means the Loops page gets its Disappearing
            // before the restart, so no loop dialog stays behind on the old page.
            Until("tap Metronome", "[page] Metronome");
            StartOn(Data, link);
        }

        /// <summary>
        /// Picks the playlist in PlaylistSelectorDialog, confirms, and waits for the outcome.
        /// </summary>
        static string AddTo(string outcome)
        {
            // The playlist selector can show up after a delay, so the selection and OK are retried
            // inside the wait until the confirmation dialog appears.
            Until(() =>
            {
                if (Shows("Select playlist"))
                {
                    Do("tap " + Playlist, "tap OK", "wait 0.4");
                }
                return Shows("[dialog] Are you sure?");
            });
            return Until("tap Yes", outcome);
        }

        /// <summary>
        /// The loop is a metronome of the chosen playlist, at its tempo, with its audio track.
        /// </summary>
        static void AssertAdded(string name) => Program.RunOnMainLoop(() =>
        {
            // Looks the metronome up by name, then loads its sequences before checking that
            // exactly one sequence exists and that its tempo is 120.
            var loop = StaticValues.Database.SelectAllMetronomes().Single(m => m.Name == name);
            StaticValues.Database.SelectMetronomeSequences(loop);
            Assert.Equal(Playlist, StaticValues.Database.SelectPlaylist(loop.PlaylistId).Name);
            Assert.Equal(120, loop.MetronomeSequences.Single().Tempo);
            // The audio track path is relative to the Documents folder under the host's data
            // folder, so this check proves the downloaded file was written there.
            Assert.True(File.Exists(Path.Combine(Host.DataFolder, "Documents", loop.AudioTrackFullPath)));
            return true;
        });

        /// <summary>
        /// The server's store folder; the tests read store.json from it to check interactions and
        /// ownership recorded on the server side.
        /// </summary>
        static readonly string Store = Path.Combine(Path.GetTempPath(), "welrazo-loops-store-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Lazy, so the first test that reads Server.Value builds the server and starts the app
        /// once, and every later test awaits the same task.
        /// </summary>
        static readonly Lazy<Task<WebApplication>> Server = new Lazy<Task<WebApplication>>(() => Start(Store));

        /// <summary>
        /// Once for the class: the server on a copy of the shipped loops plus the paid one, and
        /// the app pointed at it (set again by each test, cleared after it).
        /// </summary>
        static async Task<WebApplication> Start(string store)
        {
            // The shipped loops are copied into a fresh folder so the generated loops never touch
            // the build output.
            string loops = Path.Combine(Path.GetTempPath(), "welrazo-loops-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(loops);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "loops")))
            {
                File.Copy(file, Path.Combine(loops, Path.GetFileName(file)));
            }
            // 150000 bytes holding the values 0 to 255 over and over (byte 256 is 0 again); the
            // download test compares against this same sequence.
            File.WriteAllBytes(Path.Combine(loops, "paid.mp3"), Enumerable.Range(0, 150000).Select(i => (byte)i).ToArray());
            // Pro gets the real click audio, so adding it to a playlist leaves a playable track,
            // while Paid keeps the synthetic bytes.
            File.Copy(Path.Combine(loops, "click-120.mp3"), Path.Combine(loops, "pro.mp3"));
            // Both paid (tier 1) and tagged 4/4 only, the pro one with the click's audio.
            foreach (var (name, id, file) in new[] { ("Paid", PaidLoopId, PaidFileId), ("Pro", ProLoopId, Guid.NewGuid()) })
            {
                // Each generated loop starts from click-120.json. Removing the first tag leaves
                // Paid and Pro without Click, which the filter test depends on.
                var loop = JObject.Parse(File.ReadAllText(Path.Combine(loops, "click-120.json")));
                (loop["Id"], loop["ShareId"], loop["Name"], loop["PriceTier"], loop["BinaryFileIds"][0]) = (id, name, name + " Click", 1, file);
                ((JArray)loop["Tags"]).RemoveAt(0);
                File.WriteAllText(Path.Combine(loops, name.ToLower() + ".json"), loop.ToString());
            }

            // Port 0 lets the OS choose a free port, and server.Urls then reports the real
            // address.
            WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--loops", loops, "--store", store });
            await server.StartAsync();
            // Served sets this variable again for each test, because a test that finishes clears
            // it.
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            // A free user: no ad-free time left, so no licence discount.
            Directory.CreateDirectory(Path.Combine(Data, "shared_prefs"));
            File.WriteAllText(Path.Combine(Data, "shared_prefs", "com.welrazo_preferences.json"), "{\"RemainingOfflineTimeSeconds\":0}");
            // Starts the app once on the prepared data folder, so the free-user preferences are in
            // place before any test runs.
            StartOn(Data);

            return server;
        }

        /// <summary>
        /// Runs the test with the app pointed at the server.
        /// </summary>
        static async Task Served(Func<Task> test)
        {
            // Awaiting Server.Value here also covers the case where this test is the first to need
            // the server, and lets it start.
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", (await Server.Value).Urls.First());
            try
            {
                await test();
            }
            finally
            {
                // Cleared in finally so tests outside Served, and the other classes in the Server
                // collection, see no leftover server URL.
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }

        [Fact]
        public Task LoopsAreListedFilteredPreviewedGotForFreeAndBoughtUnpaid() => Served(async () =>
        {
            OpenLoops();
            Assert.Contains("[row] Click 120 | A two-second click bar at 120 BPM, made with sox. | Click, 4/4 | FREE", Screen());

            // The first pass turns the Click filter on, which hides Paid Click because its Click
            // tag was removed; the second pass turns it off and Paid Click shows again.
            foreach (var (from, to, paid) in new[] { ("Click: off", "Click: on", false), ("Click: on", "Click: off", true) })
            {
                TapUntil("ic_filter.png", from);
                TapUntil(from, to);
                Close("[switch]");
                Until("wait 0", "[row] Paid Click", paid);
            }

            // Counts the existing audio track files so the preview check below looks only at files
            // written after the tap on play.
            int wavs = Host.AudioTrackFiles.Count;
            TapUntil("Click 120", "Download for free");
            Do("tap ic_play.png");
            // The preview is accepted once a new audio track file is larger than 352800 bytes
            // (44100 * 8); the check runs on the main loop.
            Until(() => Program.RunOnMainLoop(() => Host.AudioTrackFiles.Skip(wavs).Any(file => new FileInfo(file).Length > 44100 * 8)));

            Assert.Contains("https://loops.example/click120", Run("tap Share"));
            TapUntil("Download for free", "Select playlist");
            AddTo("The loop has been added");
            Until("tap No", "[dialog] Success", false);
            AssertAdded("Click 120");
            // After the preview and the free add, the server's store file must hold entries with
            // InteractionType 1 and with InteractionType 3.
            Assert.All(new[] { 1, 3 }, type => Assert.Contains("\"InteractionType\": " + type, File.ReadAllText(Path.Combine(Store, "store.json"))));

            Close("Download for free");
            TapUntil("Paid Click", "[button] Buy for $0.99");
            TapUntil("Buy for $0.99", "[dialog] Warning");
            Do("tap Yes");
            AddTo("The purchase failed. No payment was taken.");
            // When the purchase fails, the dialog offers the points price of 300 CP, the same
            // tier-1 price that the API test reads.
            Assert.Contains("[button] Buy for 300 CP", Until("tap Ok", "[dialog]", false));
            // The failed purchase leaves no purchase stored locally for the paid loop.
            Assert.Null(await DependencyResolver.LocalGetPracticeLoopsPurchasesRepository().SelectPracticeLoopsPurchaseAsync(PaidLoopId));
        });

        [Fact]
        public Task ProUserGetsAPaidLoopForFreeAndTheServerRecordsItsOwnership() => Served(async () =>
        {
            var billing = (BillingStandIn)DependencyService.Get<BaseInAppBilling>();
            billing.AddPurchase(ItemType.Subscription, new InAppBillingPurchase { ProductId = "welrazo.subscription.pro", State = PurchaseState.Purchased, IsAcknowledged = true, PurchaseToken = "pro" });
            try
            {
                // The login link carries the AES-encrypted user name, first base64-encoded and
                // then URL-escaped so that characters like + and / survive in the query.
                Restart("welrazo://login?token=" + Uri.EscapeDataString(Convert.ToBase64String(DependencyResolver.LocalGetAesManager().Encrypt("bob"))) + "&email=bob@example.com");
                Until(() => DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseKind() == LicenseKind.WelrazoPremiumPro);
                OpenLoops();
                TapUntil("Pro Click", "Download for free");
                TapUntil("Download for free", "Select playlist");
                AddTo("[dialog] Success");
                Until("tap No", "[dialog] Success", false);
                Close("Download for free");
                AssertAdded("Pro Click");
                // The server side records the free Pro download as ownership, listing ProLoopId
                // among bob's OwnedLoopIds.
                Assert.Contains(ProLoopId, JObject.Parse(File.ReadAllText(Path.Combine(Store, "store.json")))["Users"]["bob"]["OwnedLoopIds"].ToObject<Guid[]>());
            }
            finally
            {
                // Removes the subscription, wipes the signed-in user and restarts until the
                // licence is Free again, so later tests run as a free user.
                await billing.ConsumePurchaseAsync("welrazo.subscription.pro", "pro");
                await DependencyResolver.LocalGetWelrazoCloudManager().WipeLoggedUserDataAsync();
                Restart(null);
                Until(() => DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseKind() == LicenseKind.Free);
            }
        });

        [Fact]
        public Task SigningInFromALoopReopensThatLoop() => Served(async () =>
        {
            OpenLoops();
            TapUntil("Paid Click", "Buy for");
            TapUntil("Buy for", "[dialog] Warning");
            Until("tap Sign in", "[dialog] Warning", false);
            Close("Buy for");
            try
            {
                Restart("welrazo://login?token=" + Uri.EscapeDataString(Convert.ToBase64String(DependencyResolver.LocalGetAesManager().Encrypt("ann"))) + "&email=ann@example.com");
                // After the sign-in restart, the loop that was open when Sign in was tapped must
                // show again with its Buy button.
                Until("wait 0.1", "Buy for");
            }
            finally
            {
                Close("Buy for");
                await DependencyResolver.LocalGetWelrazoCloudManager().WipeLoggedUserDataAsync();
                Restart(null);
            }
        });

        [Fact]
        public Task LoopsApiRetriesOnceAfter401AndDownloadsIn64KiBChunks() => Served(async () =>
        {
            var tokens = DependencyResolver.LocalGetWelrazoLoopsApiEncryptedJwtTokenStorageProvider();
            // Clearing the token makes the first API call go without a valid token; the assert
            // below shows a new token was stored along the way.
            tokens.JwtToken = string.Empty;
            var loops = DependencyResolver.LocalGetWelrazoLoopsApiManager();

            Assert.Equal(300, (await loops.GetPriceTiersInfoAsync()).Single(tier => tier.PriceTier == 1).WelrazoPointsPrice);
            Assert.False(string.IsNullOrEmpty(tokens.JwtToken));

            var progress = new List<long>();
            var target = new MemoryStream();
            Assert.True(await loops.DownloadLoopBinaryFileAsync(target, PaidFileId, 150000, p => progress.Add(p.DownloadedBytes)));
            // With 64 KiB chunks the progress reports for 150000 bytes are 65536, then 131072,
            // then the final 18928 bytes for 150000 in total.
            Assert.Equal(new long[] { 65536, 131072, 150000 }, progress);
            Assert.Equal(Enumerable.Range(0, 150000).Select(i => (byte)i), target.ToArray());
        });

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
            // The server is awaited only so that the class's one-time app start has happened; the
            // URL is then cleared because this theory does not run inside Served.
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

            // Worked cases: tier 2 with no licence shows p2 and the bonus text. Tier 2 with a
            // discount drops to tier 1 and shows p1. Tier 1 with a discount drops to tier 0, which
            // has no price, so it is free. Tier 2 with all loops available is free.
            await dialog.SetupDialogAsync(header, tiers, discounted, allAvailable);

            Assert.Equal((free, price, bonus), (dialog.IsFreeOfCharge, dialog.LocalizedPriceWithDiscount, dialog.IsBonusInfoTextVisible));
        }
    }
}
