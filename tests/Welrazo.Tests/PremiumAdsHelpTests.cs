using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Services;
using Shared.Billing.Abstractions;
using Welrazo.ApplicationPages;
using Welrazo.Helpers;
using Welrazo.Licensing.Features;
using Welrazo.OfflineMode;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Premium and ad-free time, ads, help; from the program's start.
    /// </summary>
    [Collection("Server")]
    public class PremiumAdsHelpTests
    {
        /// <summary>
        /// A single data folder for the class, so each restart finds the settings and state the
        /// previous one left.
        /// </summary>
        static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "welrazo-premium-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Starts with no purchased licence and the given ad-free time, restarting so the app
        /// reads them (one preferences store per process). The time is set on the Settings page:
        /// the metronome page's ad-free timer, which opening Settings stops, would write its own
        /// count over it.
        /// </summary>
        static void Start(int remainingOfflineSeconds = 1800)
        {
            if (Application.Current != null)
            {
                // No ads are fetched before the test's own server is set.
                StaticValues.Settings.RemainingOfflineTimeSeconds = 1800;
            }
            // The first start opens the Settings page. Opening Settings stops the ad-free timer,
            // so the values written next are not overwritten before the second start reads them.
            StartOn(DataFolder);
            Do("tap [menu]");
            Until("tap Settings", "[page] Settings");
            StaticValues.Settings.RemainingOfflineTimeSeconds = remainingOfflineSeconds;
            // An empty purchase list sets the licence to none before the restart, whatever an
            // earlier test bought.
            DependencyResolver.LocalGetLicenseManager().UpdateCurrentLicenseStatusDetails(new InAppBillingPurchase[0]);
            StartOn(DataFolder);
        }

        [Fact]
        public void PremiumPageShowsTheStoresOffersAndAPurchaseEndsUnpaid()
        {
            Start();
            Until("tap [menu]", "Ad-free time remaining");
            // The page is ready once the $29.99 one-time offer shows; the assertions that follow
            // read the rest of the offers from that same screen text.
            var page = Until("tap Ad-free time", "[button] $29.99 one-time purchase");

            Assert.Contains("Welrazo Premium Basic", page);
            Assert.Contains("[button] $2.99 / month", page);
            Assert.Contains("[button] $4.99 / month", page);
            Assert.DoesNotContain("Please check your internet connection.", page);

            Until("tap $29.99", "The purchase failed. No payment was taken.");
            Until("tap Ok", "The purchase failed", false);
            Assert.Null(DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseStatusDetails());
        }

        [Fact]
        public void PlayingCountsTheAdFreeTimeDownAndStoppingFreezesIt()
        {
            Start();
            var played = System.Diagnostics.Stopwatch.StartNew();
            Until("tap ic_play_big.png", "ic_stop_big.png");
            var viewModel = Program.RunOnMainLoop(() => (Welrazo.ViewModels.MetronomePageViewModel)((Page)((MetronomeTabsPage)((MainPage)Application.Current.MainPage).CurrentPage).CurrentTab).BindingContext);
            // 0:29:57 means 3 seconds have been used from the 1800 that Start set.
            Until(() => viewModel.RemainingOfflineTimeString.EndsWith("0:29:57"));
            Until("tap ic_stop_big.png", "ic_play_big.png");
            played.Stop();
            var menu = Until("tap [menu]", "Ad-free time remaining: ");
            // Takes the time from the menu line that reads "Ad-free time remaining: h:mm:ss".
            var left = TimeSpan.Parse(menu.Split('\n').Single(l => l.Contains("Ad-free time remaining: ")).Split(": ")[1]);

            // One second off per second played, and none while stopped.
            Assert.InRange(1800 - left.TotalSeconds, 3, played.Elapsed.TotalSeconds + 1);
            // The screen after two more seconds must match the earlier menu text exactly, which
            // shows the count stays frozen while stopped.
            Run("wait 2");
            Assert.Equal(menu, Run("wait 0"));
        }

        [Fact]
        public async Task BannerRotatesTheServersAdsAndReportsTheirDisplays()
        {
            var storeFolder = Path.Combine(Path.GetTempPath(), "welrazo-ads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storeFolder);
            var ids = new[] { new Guid(1, 0, 0, new byte[8]), new Guid(2, 0, 0, new byte[8]) };
            // Writes two ads with ids 1 and 2 (the remaining Guid parts are zero) into a fresh
            // store file, titled First ad and Second ad.
            File.WriteAllText(Path.Combine(storeFolder, "store.json"), "{\"AdConfigurations\":[" + string.Join(",", ids.Select((id, i) => $"{{\"Id\":\"{id}\",\"Version\":1,\"Title1\":\"{(i == 0 ? "First" : "Second")} ad\",\"ClickUrl\":\"https://a.example\",\"BackgroundColor\":\"#000000\",\"TitleFontColor\":\"#FFFFFF\",\"TextFontColor\":\"#FFFFFF\"}}")) + "]}");
            // await using stops and disposes this server when the test ends, unlike the shared
            // server of the loops tests.
            await using WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", storeFolder });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            try
            {
                // With no ad-free time left, the banner shows ads from the start.
                Start(0);
                Until("wait 0", "[tap] First ad");
                // A restarted rotation shows the next ad at once, as the pages' 20-second tick would.
                _ = Program.RunOnMainLoop(() => StaticValues.RestAdsRotator.StartRotatingAds(50, 60, null));
                Until("wait 0", "[tap] Second ad");

                var store = Path.Combine(storeFolder, "store.json");
                // Waits until the server's store file maps each ad id to 1.
                Until(() => ids.All(id => File.ReadAllText(store).Contains($"\"{id}\": 1")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }

        [Fact]
        public async Task ForeverPurchaseGivesUltimateAndNoAds()
        {
            Start();
            var billing = (BillingStandIn)DependencyService.Get<BaseInAppBilling>();
            billing.AddPurchase(ItemType.InAppPurchase, new InAppBillingPurchase
            {
                ProductId = "welrazo.time.forever", State = PurchaseState.Purchased, IsAcknowledged = true, TransactionIdentifier = "t1", PurchaseToken = "p1"
            });
            try
            {
                StartOn(DataFolder);
                Until(() => DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseStatusDetails()?.LicenseKind == LicenseKind.WelrazoPremiumUltimate);

                Assert.True(StaticHelpers.HasAdsTurnedOff());
                Until("wait 0", "[page] Metronome");
                Assert.DoesNotContain("[overlay]", Run("wait 0"));
            }
            finally
            {
                await billing.ConsumePurchaseAsync("welrazo.time.forever", "p1");
                // After consuming the purchase, Start clears the licence for the tests that
                // follow.
                Start();
            }
        }

        [Fact]
        public void EachHelpButtonOpensItsTutorial()
        {
            Start();
            Until("tap [menu]", "Ad-free time remaining");
            Until("tap Help", "[page] Help");
            // The page builds its tutorials after it shows; a button tapped before that does nothing.
            foreach (var (button, title) in new[] { ("Welcome tour", "Welcome to Welrazo"), ("Playlist editor", "A playlist holds metronomes."), ("Practice charts", "The practice charts show how long"), ("Practice loops", "Use search to find loops by name"), ("Achievements", "Practise with the metronome to unlock achievements.") })
            {
                TapUntil(button, title);
                Assert.Contains("[button] Previous", Until("wait 0", title));
                Until("tap X", "[button] Previous", false);
            }
        }

        [Fact]
        public void FirstVisitTutorialOpensOnceUntilHintsAreReset()
        {
            Start();
            const string Tutorial = "Practise with the metronome to unlock achievements.";
            Until("tap [menu]", "Ad-free time remaining");
            Until("tap Achievements", Tutorial);
            Until("tap X", "[dialog] Are you sure?");
            Until("tap Yes", Tutorial, false);
            Until("back", "[page] Metronome");

            Until("tap [menu]", "Ad-free time remaining");
            // The second visit shows the list straight away; the one-second wait gives a late
            // tutorial time to appear before the assert.
            Until("tap Achievements", "[row] Preparation");
            Run("wait 1");
            Assert.DoesNotContain(Tutorial, Run("wait 0"));
            Until("back", "[page] Metronome");

            Until("tap [menu]", "Ad-free time remaining");
            Until("tap Settings", "Miscellaneous");
            Until("tap Miscellaneous", "Reset all hints");
            Until("tap Reset all hints", "[dialog] Success");
            Until("tap Ok", "[dialog] Success", false);
            Until("back", "[page] Settings");
            Until("back", "[page] Metronome");
            Until("tap [menu]", "Ad-free time remaining");
            // Resetting the hints makes the first-visit tutorial open again.
            Until("tap Achievements", Tutorial);
        }

        [Fact]
        public void EmptyAdFreeTimeReportsElapsed()
        {
            // Two seconds of ad-free time make the manager's countdown reach zero and raise
            // OnOfflineTimeElapsed shortly after it starts.
            Start(2);
            var manager = new OfflineModeTimeManager();
            var elapsed = 0;
            manager.OnOfflineTimeElapsed += (s, e) => elapsed++;

            manager.StartTimer(false);
            Until(() => elapsed >= 1);
            manager.StopTimer();

            // Once the time has run out, the stored remaining time is 0.
            Assert.Equal(0, StaticValues.Settings.RemainingOfflineTimeSeconds);
        }

        [Fact]
        public void TierComesFromTheBiggestPurchaseAndSetsTheLimits()
        {
            Start();
            // Set with the ad-free timer stopped, as the playlists tab stops it: a running timer
            // writes its own count back.
            Until("tap Playlists", "[page] Playlists");
            StaticValues.Settings.RemainingOfflineTimeSeconds = 0;
            var licenseManager = DependencyResolver.LocalGetLicenseManager();
            // With no purchase, the free limits are 6 metronomes in total and 3 sequences per
            // metronome.
            Assert.Equal((6, 3), (licenseManager.GetCurrentLicenseLimits().MaxTotalMetronomesCount, licenseManager.GetCurrentLicenseLimits().MaxSequencesCountInMetronome));

            licenseManager.UpdateCurrentLicenseStatusDetails(new[] { new InAppBillingPurchase { ProductId = "welrazo.subscription.basic" } });
            var basic = licenseManager.GetCurrentLicenseLimits();
            Assert.Equal((20, 6), (basic.MaxTotalMetronomesCount, basic.MaxSequencesCountInMetronome));
            Assert.False(basic.HasFeature(ProductFeatures.AudioTrackMetronomeSupport));

            // Given both Basic and Pro, the licence becomes Pro, the larger of the two, and Pro
            // includes ads turned off.
            licenseManager.UpdateCurrentLicenseStatusDetails(new[] { new InAppBillingPurchase { ProductId = "welrazo.subscription.basic" }, new InAppBillingPurchase { ProductId = "welrazo.subscription.pro" } });
            Assert.Equal(LicenseKind.WelrazoPremiumPro, licenseManager.GetCurrentLicenseKind());
            Assert.True(licenseManager.GetCurrentLicenseLimits().HasFeature(ProductFeatures.AdsTurnedOff));

            Assert.False(licenseManager.IsWelrazoPremiumLicenseAboutToEnd());

            licenseManager.UpdateCurrentLicenseStatusDetails(new InAppBillingPurchase[0]);
            Assert.Equal(LicenseKind.Free, licenseManager.GetCurrentLicenseKind());
            // With no purchase left, the licence drops to Free and
            // IsWelrazoPremiumLicenseAboutToEnd returns true; while Pro was held it returned
            // false.
            Assert.True(licenseManager.IsWelrazoPremiumLicenseAboutToEnd());
        }
    }
}
