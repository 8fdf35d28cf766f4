using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Services;
using Shared.Billing.Abstractions;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Helpers;
using Welrazo.Licensing.Features;
using Welrazo.Models;
using Welrazo.OfflineMode;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// Jobs 23-25: premium and ad-free time, ads, help; from the program's start.
    /// </summary>
    [Collection("Server")]
    public class PremiumAdsHelpTests
    {
        static string Run(string command)
        {
            Program.Execute(command);
            Program.Settle();
            return Program.RunOnMainLoop(() => PagePrinter.Read().Text);
        }

        static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "welrazo-premium-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Starts with no purchased licence and the given ad-free time, restarting so the app
        /// reads them (one preferences store per process).
        /// </summary>
        static void Start(int remainingOfflineSeconds = 1800)
        {
            if (Application.Current != null)
            {
                // No ads are fetched before the test's own server is set.
                StaticValues.Settings.RemainingOfflineTimeSeconds = 1800;
            }
            Program.Start(DataFolder, null);
            Program.Settle();
            StaticValues.Settings.RemainingOfflineTimeSeconds = remainingOfflineSeconds;
            DependencyResolver.LocalGetLicenseManager().UpdateCurrentLicenseStatusDetails(new InAppBillingPurchase[0]);
            Program.Start(DataFolder, null);
            Program.Settle();
        }

        [Fact]
        public void PremiumPageListsTiersAndAPurchaseEndsUnpaid()
        {
            Start();
            Run("tap [menu]");
            var page = Run("tap Ad-free time");

            Assert.Contains("Welrazo Premium Basic", page);
            Assert.Contains("Welrazo Premium Ultimate", page);
            Assert.Contains("Please check your internet connection.", page);

            var viewModel = Program.RunOnMainLoop(() => (OfflineModeSettingsViewModel)((MainPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.OfType<OfflineModeSettings>().Last().BindingContext);
            var ultimate = viewModel.PurchaseOptions.Single(o => o.LicenseKind == LicenseKind.WelrazoPremiumUltimate);
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try
            {
                Program.RunOnMainLoop(() => { viewModel.PurchaseProductOfferTappedCommand.Execute(new OfflineModeSettingsPriceOfferModel { ParentProduct = ultimate }); return 0; });
                Run("wait 1");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("The purchase failed. No payment was taken.", shown.ToString());
            Assert.Null(DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseStatusDetails());
        }

        [Fact]
        public void PlayingCountsTheAdFreeTimeDownAndStoppingFreezesIt()
        {
            Start();
            Run("tap ic_play_big.png");
            Run("wait 3");
            Run("tap ic_stop_big.png");
            var menu = Run("tap [menu]");
            var left = TimeSpan.Parse(menu.Split('\n').Single(l => l.Contains("Ad-free time remaining: ")).Split(": ")[1]);
            Run("wait 2");

            Assert.InRange(1800 - left.TotalSeconds, 2, 5);
            Assert.Equal(menu, Run("wait 0"));
        }

        [Fact]
        public async Task BannerRotatesTheServersAdsAndReportsTheirDisplays()
        {
            var storeFolder = Path.Combine(Path.GetTempPath(), "welrazo-ads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storeFolder);
            var ids = new[] { new Guid(1, 0, 0, new byte[8]), new Guid(2, 0, 0, new byte[8]) };
            File.WriteAllText(Path.Combine(storeFolder, "store.json"), "{\"AdConfigurations\":[" + string.Join(",", ids.Select((id, i) => $"{{\"Id\":\"{id}\",\"Version\":1,\"Title1\":\"{(i == 0 ? "First" : "Second")} ad\",\"ClickUrl\":\"https://a.example\",\"BackgroundColor\":\"#000000\",\"TitleFontColor\":\"#FFFFFF\",\"TextFontColor\":\"#FFFFFF\"}}")) + "]}");
            await using WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", storeFolder });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            try
            {
                Start(0);
                Assert.Contains("[tap] First ad", Run("wait 2"));
                // A restarted rotation shows the next ad at once, as the pages' 20-second tick would.
                _ = Program.RunOnMainLoop(() => StaticValues.RestAdsRotator.StartRotatingAds(50, 60, null));
                Assert.Contains("[tap] Second ad", Run("wait 1"));
                Run("wait 1");

                var store = File.ReadAllText(Path.Combine(storeFolder, "store.json"));
                Assert.All(ids, id => Assert.Contains($"\"{id}\": 1", store));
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
                Program.Start(DataFolder, null);
                Program.Settle();
                var screen = Run("wait 2");

                Assert.Equal(LicenseKind.WelrazoPremiumUltimate, DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseStatusDetails().LicenseKind);
                Assert.True(StaticHelpers.HasAdsTurnedOff());
                Assert.DoesNotContain("[overlay]", screen);
            }
            finally
            {
                await billing.ConsumePurchaseAsync("welrazo.time.forever", "p1");
                Start();
            }
        }

        [Fact]
        public void EachHelpButtonOpensItsTutorial()
        {
            Start();
            Run("tap [menu]");
            Run("tap Help");
            Run("wait 1");
            foreach (var button in new[] { "Welcome tour", "Playlist editor", "Practice charts", "Practice loops", "Achievements" })
            {
                Run("tap " + button);
                var screen = Run("wait 1");
                Assert.Contains("[button] X", screen);
                Assert.Contains("[button] Previous", screen);
                Run("tap X");
                Assert.DoesNotContain("[button] Previous", Run("wait 1"));
            }
        }

        [Fact]
        public async Task EmptyAdFreeTimeReportsElapsed()
        {
            Start(2);
            var manager = new OfflineModeTimeManager();
            var elapsed = 0;
            manager.OnOfflineTimeElapsed += (s, e) => elapsed++;

            manager.StartTimer(false);
            await Task.Delay(3500);
            manager.StopTimer();

            Assert.Equal(0, StaticValues.Settings.RemainingOfflineTimeSeconds);
            Assert.True(elapsed >= 1);
        }

        [Fact]
        public void TierComesFromTheBiggestPurchaseAndSetsTheLimits()
        {
            Start();
            StaticValues.Settings.RemainingOfflineTimeSeconds = 0;
            var licenseManager = DependencyResolver.LocalGetLicenseManager();
            Assert.Equal((6, 3), (licenseManager.GetCurrentLicenseLimits().MaxTotalMetronomesCount, licenseManager.GetCurrentLicenseLimits().MaxSequencesCountInMetronome));

            licenseManager.UpdateCurrentLicenseStatusDetails(new[] { new InAppBillingPurchase { ProductId = "welrazo.subscription.basic" } });
            var basic = licenseManager.GetCurrentLicenseLimits();
            Assert.Equal((20, 6), (basic.MaxTotalMetronomesCount, basic.MaxSequencesCountInMetronome));
            Assert.False(basic.HasFeature(ProductFeatures.AudioTrackMetronomeSupport));

            licenseManager.UpdateCurrentLicenseStatusDetails(new[] { new InAppBillingPurchase { ProductId = "welrazo.subscription.basic" }, new InAppBillingPurchase { ProductId = "welrazo.subscription.pro" } });
            Assert.Equal(LicenseKind.WelrazoPremiumPro, licenseManager.GetCurrentLicenseKind());
            Assert.True(licenseManager.GetCurrentLicenseLimits().HasFeature(ProductFeatures.AdsTurnedOff));

            licenseManager.UpdateCurrentLicenseStatusDetails(new InAppBillingPurchase[0]);
            Assert.Equal(LicenseKind.Free, licenseManager.GetCurrentLicenseKind());
        }
    }
}
