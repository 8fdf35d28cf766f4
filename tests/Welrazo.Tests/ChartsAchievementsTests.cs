using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Welrazo.ApplicationPages;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeCharts.Engine.AchievementEvaluators;
using Welrazo.PracticeCharts.Models;
using Welrazo.ViewModels.PracticeCharts;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Practice charts and achievements, from the program's start, and their rules.
    /// </summary>
    [Collection("Server")]
    public class ChartsAchievementsTests
    {
        /// <summary>
        /// Reads the binding context of the page MainPage currently shows, on the main loop; the
        /// cast throws when another page's view model is showing.
        /// </summary>
        static T Shown<T>() => Program.RunOnMainLoop(() => (T)((MainPage)Application.Current.MainPage).CurrentPage.BindingContext);

        /// <summary>
        /// Sums today's day-resolution chart entries, blocking on the repository task.
        /// </summary>
        static int TodaySeconds() => DependencyResolver.LocalGetSummedPracticeChartsRepository()
            .SelectSummedPracticeChartsEntriesDetailsForPeriod(DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day)).Result.Sum(e => e.Sum);

        [Fact]
        public void PlayingAddsToTodaysChartMonthsSumDaysAndTheChartSharesAsImage()
        {
            var data = StartOnFreshFolder();
            Until("wait 1", "ic_play_big.png");
            Until("tap ic_play_big.png", "ic_stop_big.png");
            Run("wait 7");
            Run("tap ic_stop_big.png");
            Run("wait 1");
            int played = TodaySeconds();
            // The 7 s wait plus the taps and waits around it, so a second either side is allowed.
            Assert.InRange(played, 6, 9);

            // The summary under the chart shows once the chart has scrolled to the selected period.
            static string Summary(int seconds) => $"{seconds / 60:00} min {seconds % 60:00} s{Environment.NewLine}  Total practice time";
            Run("tap [menu]");
            Until("tap Practice charts", Summary(played));

            // Yesterday, or tomorrow on the first of the month: for example on the 1st it is the
            // 2nd, so the day stays in the current month but never today, and the 100 seconds show
            // only in the Months sum.
            var otherDay = DateTime.Now.Day == 1 ? DateTime.Now.AddDays(1) : DateTime.Now.AddDays(-1);
            DependencyResolver.LocalGetPendingSynchronizationPracticeChartsRepository()
                .AddOrUpdateMetronomeTime(otherDay.AsPeriodString(DateTimePeriodResolution.Hour), 60, 100).Wait();
            Until("tap Months", Summary(played + 100));

            Run("tap ic_share.png");
            var shared = Run("wait 1");
            // Single also asserts that sharing wrote exactly one PNG into the charts share cache.
            var png = Directory.GetFiles(Path.Combine(data, "cache", "share_temp", "charts"), "*.png").Single();
            Assert.Contains("SEND type=image/png", shared);
            Assert.Contains(Path.GetFileName(png), shared);
        }

        [Fact]
        public async Task WarmupIsAchievedClaimedAndItsPointsBuyAdFreeHoursOnlyWhenTheServerSaysEligible()
        {
            // Port 0 lets the OS pick a free port; server.Urls gives the real address once the
            // server has started.
            await using WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", server.Urls.First());
            try
            {
                StartOnFreshFolder();
                // 1801 s is over the 1800 s half hour, so the evaluation grants Warm-up (WRMP) but
                // not TRNG.
                await DependencyResolver.LocalGetPendingSynchronizationPracticeChartsRepository()
                    .AddOrUpdateMetronomeTime(DateTime.Now.AsPeriodString(DateTimePeriodResolution.Hour), 120, 1801);
                await DependencyResolver.LocalGetAchievementsEvaluator().EvaluateAchievements();
                Run("tap [menu]");
                Run("tap Achievements");
                Run("wait 1");
                Assert.True(Shown<AchievementsBrowserViewModel>().AchievementDataRows.Single(r => r.Key == "WRMP").IsAlreadyAchieved);
                Assert.False(Shown<AchievementsBrowserViewModel>().AchievementDataRows.Single(r => r.Key == "TRNG").IsAlreadyAchieved);

                var points = DependencyResolver.LocalGetWelrazoPointsManager();
                int before = points.GetCurrentWelrazoPointsAmount();
                Assert.Contains("Warm-up", Run("tap Claim"));
                // The first claim adds 2 points and the second one 1 more.
                Assert.Equal(before + 2, points.GetCurrentWelrazoPointsAmount());
                Run("wait 1");
                Run("tap Claim");
                Assert.Equal(before + 3, points.GetCurrentWelrazoPointsAmount());

                DependencyResolver.LocalGetWelrazoCloudManager().PersistLoggedUserData("alice@example.com",
                    Convert.ToBase64String(DependencyResolver.LocalGetAesManager().Encrypt("alice")));
                // Enough points here, none on the server: it refuses.
                points.ResetPendingSynchronizationWelrazoPoints();
                points.UpdateCloudSynchronizedWelrazoPoints(350);
                var hours = StaticValues.Settings.RemainingOfflineTimeSeconds;
                Run("tap Browse rewards");
                Run("wait 1");
                Run("tap + 10 h");
                Assert.Contains("Not enough points", Until("tap Yes", "Not enough points"));
                Assert.Equal(hours, StaticValues.Settings.RemainingOfflineTimeSeconds);
                Assert.Equal(0, points.GetCurrentWelrazoPointsAmount());

                // The same points uploaded: the server says eligible. The hours stay once the
                // metronome page's ad-free countdown runs again.
                Until("tap OK", "try again later");
                Run("tap OK");
                // From 0 pending, 400 more is enough once uploaded; the purchase then costs 350,
                // leaving the 50 asserted below.
                points.AddWelrazoPoints(400);
                TapUntil("+ 10 h", "[button] Yes");
                Assert.Contains("10 hours", Until("tap Yes", "Success"));
                Run("tap OK");
                Run("back");
                Run("back");
                Until("wait 0.5", "ic_play_big.png");
                Run("wait 6");
                // Ten hours are 36,000 seconds, and they only show after the metronome page runs
                // its countdown again.
                Assert.Equal(hours + 10 * 3600, StaticValues.Settings.RemainingOfflineTimeSeconds);
                Assert.Equal(50, points.GetCurrentWelrazoPointsAmount());
            }
            finally
            {
                // Cleared so that later tests do not reach this server, which is disposed when the
                // method ends.
                Environment.SetEnvironmentVariable("WELRAZO_SERVER_URL", null);
            }
        }

        /// <summary>
        /// Warm-up needs more than 1800 s; the everyday evaluator, with yesterday as its last
        /// update, progresses at 4 and grants at 5 (the sixth day); a two-day gap restarts the
        /// streak, and 1800 s changes nothing.
        /// </summary>
        [Theory]
        [InlineData(1800, null, 0, AchievementEvaluationResult.NotGrantedNotProgressed)]
        [InlineData(1801, null, 0, AchievementEvaluationResult.Granted)]
        [InlineData(1801, -1, 4, AchievementEvaluationResult.Progressed)]
        [InlineData(1801, -1, 5, AchievementEvaluationResult.Granted)]
        [InlineData(1801, -2, 5, AchievementEvaluationResult.ProgressRestarted)]
        [InlineData(1800, -1, 5, AchievementEvaluationResult.NotGrantedNotProgressed)]
        public void WarmupGrantsOverHalfAnHourAndEverydayWarmupOnTheSixthDayInARow(int seconds, int? lastUpdateDays, int progress, AchievementEvaluationResult expected)
        {
            var requirements = new AchievementRequirementService();
            IAchievementEvaluator evaluator = lastUpdateDays == null
                ? new WarmupEvaluator(requirements)
                : new EverydaysWarmupEvaluator(requirements, new DateTimePeriodService());
            // The single-day evaluator gets no entry; the everyday one gets an entry dated
            // lastUpdateDays days back.
            var entry = lastUpdateDays == null ? null : new AchievementEntry
            {
                Key = evaluator.AchievementKey,
                LastUpdatePeriodDate = DateTime.Now.AddDays(lastUpdateDays.Value).AsPeriodString(DateTimePeriodResolution.Day),
                AchievingProgressValue = progress
            };

            Assert.Equal(expected, evaluator.EvaluateProgressOrGrant(entry, seconds));
        }

        [Fact]
        public async Task MonthSumsKeepTheHoursAtTheMonthEdges()
        {
            StartOnFreshFolder();
            var pending = DependencyResolver.LocalGetPendingSynchronizationPracticeChartsRepository();
            // Periods are hour strings, yyyyMMddHH; the entries fall in the last hour of January,
            // two in February, and the first hour of March.
            await pending.AddOrUpdateMetronomeTime("2025013123", 100, 1);
            await pending.AddOrUpdateMetronomeTime("2025020100", 100, 2);
            await pending.AddOrUpdateAudioTrackTime("2025022823", 4);
            await pending.AddOrUpdateMetronomeTime("2025030100", 100, 8);
            var periods = new DateTimePeriodService();

            var february = await DependencyResolver.LocalGetSummedPracticeChartsRepository()
                .SelectSummedPracticeChartsEntries(periods.AddValueToPeriod("202502", -1), "202503");

            Assert.Equal(6, february.Sum(e => e.Sum));
            // Adding one month to December rolls over into January of the next year.
            Assert.Equal("202601", periods.AddValueToPeriod("202512", 1));
        }

        [Fact]
        public void ClaimsMultiplyTheRewardAndSpendingLowersOnlyThePendingPart()
        {
            StartOnFreshFolder();
            var points = DependencyResolver.LocalGetWelrazoPointsManager();
            points.ResetPendingSynchronizationWelrazoPoints();
            points.UpdateCloudSynchronizedWelrazoPoints(100);
            DependencyResolver.LocalGetAchievementRewarder().GrantWelrazoPointsReward("RSYS", 2);
            points.AddWelrazoPoints(-DependencyResolver.LocalGetAchievementRewarder().GetAchievementRewardWelrazoPointsPrice("AD010"));

            // Pending starts at 0, the doubled RSYS reward adds 70 and AD010 costs 350, giving
            // -280; the current amount adds the 100 cloud points, giving -180.
            Assert.Equal(-280, points.GetPendingSynchronizationWelrazoPointsAmount());
            Assert.Equal(-180, points.GetCurrentWelrazoPointsAmount());
        }
    }
}
