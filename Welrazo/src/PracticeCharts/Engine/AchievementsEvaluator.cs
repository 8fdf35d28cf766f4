/*
 * Runs the daily achievement pass. It sums today's practice-chart entries, asks each evaluator in
 * list order for an outcome, and stores that outcome by inserting or updating the key's
 * AchievementEntry. A grant also shows a claim notification, sets the pending-claim setting and
 * broadcasts OnAchievementGranted through MessagingCenter. The evaluator list is built on the
 * first pass and reused, and entries already updated today are skipped, so each entry changes at
 * most once a day.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Analytics.Engine;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Models;
using Welrazo.PracticeCharts.Repositories;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Xamarin.Forms;
using AppHelpers = Welrazo.Helpers;

namespace Welrazo.PracticeCharts.Engine
{
    public class AchievementsEvaluator : IAchievementsEvaluator
    {
        private readonly ISummedPracticeChartsRepository _summedPracticeChartsRepository;
        private readonly IAchievementsRepository _achievementsRepository;
        private readonly IAchievementEvaluatorsProvider _achievementEvaluatorsProvider;
        private readonly IAchievementDataProvider _achievementDataProvider;
        private readonly IActionNotificationDisplayer _actionNotificationDisplayer;
        private readonly IAnalyticsEventLogger _analyticsEventLogger;
        /// <summary>
        /// Filled on the first EvaluateAchievements call and kept for as long as this instance
        /// lives.
        /// </summary>
        private System.Collections.Generic.List<IAchievementEvaluator> _achievementEvaluators;

        /// <summary>
        /// Bound to the claim action of grant notifications. It is set in the constructor and only
        /// broadcasts OnActionNotificationClaimRewardTapped.
        /// </summary>
        public ICommand ClaimRewardNotificationTappedCommand { get; set; }

        public AchievementsEvaluator(ISummedPracticeChartsRepository summedPracticeChartsRepository, IAchievementsRepository achievementsRepository, IAchievementEvaluatorsProvider achievementEvaluatorsProvider, IAchievementDataProvider achievementDataProvider, IActionNotificationDisplayer actionNotificationDisplayer, IAnalyticsEventLogger analyticsEventLogger)
        {
            _summedPracticeChartsRepository = summedPracticeChartsRepository;
            _achievementsRepository = achievementsRepository;
            _achievementEvaluatorsProvider = achievementEvaluatorsProvider;
            _achievementDataProvider = achievementDataProvider;
            _actionNotificationDisplayer = actionNotificationDisplayer;
            _analyticsEventLogger = analyticsEventLogger;

            ClaimRewardNotificationTappedCommand = new DelegateCommand(ClaimRewardNotificationTapped);
        }

        /// <summary>
        /// Every failure, including repository and notification errors, is caught and logged, so a
        /// failed pass ends quietly. Writes that were already awaited before the failure stay in
        /// place.
        /// </summary>
        public async Task EvaluateAchievements()
        {
            try
            {
                if (_achievementEvaluators == null)
                {
                    _achievementEvaluators = _achievementEvaluatorsProvider.ProvideAchievementEvaluators();
                }

                var nowPeriod = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                var achievementEntires = await _achievementsRepository.SelectAchievementEntries().ConfigureAwait(false);

                var todaysPracticeChartSummary = await _summedPracticeChartsRepository.SelectSummedPracticeChartsEntriesDetailsForPeriod(nowPeriod).ConfigureAwait(false);

                // The total practice sum for today across all summary rows. Zero or less means
                // there is nothing to evaluate, and no entry is touched.
                var todayPracticeChartsSum = todaysPracticeChartSummary.Sum(pc => pc.Sum);

                if (todayPracticeChartsSum > 0)
                {
                    foreach (var achievementEvaluator in _achievementEvaluators)
                    {
                        // Entries updated today are skipped without stopping the loop, so repeated
                        // passes on the same day cannot extend a streak or grant a key twice.
                        var achievementIsProcessedToday = IsAchievementAchievedOrProgressedToday(achievementEntires, achievementEvaluator.AchievementKey);
                        if (achievementIsProcessedToday == false)
                        {
                            // FirstOrDefault yields null for a key that was never stored, and both
                            // the evaluators and the write helpers treat null as a fresh entry.
                            var achievementEntry = achievementEntires.FirstOrDefault(ae => ae.Key == achievementEvaluator.AchievementKey);

                            var evaluationResult = achievementEvaluator.EvaluateProgressOrGrant(achievementEntry, todayPracticeChartsSum);
                            // The first evaluator with no outcome ends the pass. For example, a
                            // sum of 4000 gets outcomes from PREP, WRMP, RWRM, TRNG and RSYS; GDTR
                            // at 7200 then returns none, and PROD, RMAR and MDNS are never asked.
                            if (evaluationResult == AchievementEvaluationResult.NotGrantedNotProgressed)
                            {
                                break;
                            }
                            else if (evaluationResult == AchievementEvaluationResult.Granted)
                            {
                                // The entry is written before the notification appears, so the
                                // claim it offers is already stored as pending.
                                await GrantAchievement(achievementEvaluator.AchievementKey, achievementEntry);
                                await _actionNotificationDisplayer.ShowWithSingleAction((string)_achievementDataProvider.GetAchievementImage(achievementEvaluator.AchievementKey), AppResources.AchievementsAchieved + " " + _achievementDataProvider.GetAchievementName(achievementEvaluator.AchievementKey), AppResources.AchievementsClaim, ClaimRewardNotificationTappedCommand, isOnScreenBottom: false);
                                NotifyAchievementGranted();
                            }
                            else if (evaluationResult == AchievementEvaluationResult.Progressed)
                            {
                                await IncrementAchievementProgress(achievementEvaluator.AchievementKey, achievementEntry);
                            }
                            else if (evaluationResult == AchievementEvaluationResult.ProgressRestarted)
                            {
                                await RestartAchievementProgress(achievementEvaluator.AchievementKey, achievementEntry);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await ex.LogException(nameof(AchievementsEvaluator)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Compares the stored last-update day with today's day string. Only an exact match counts,
        /// so a missing entry or one from an earlier day is evaluated again.
        /// </summary>
        private bool IsAchievementAchievedOrProgressedToday(System.Collections.Generic.List<AchievementEntry> achievementEntires, string achievementKey)
        {
            var nowPeriod = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
            return achievementEntires.Any(ae => (ae.Key == achievementKey) && (ae.LastUpdatePeriodDate == nowPeriod));
        }

        /// <summary>
        /// A first grant inserts an entry at level 1 with one pending claim. A repeat grant raises
        /// the level and the pending claims by one each, so unclaimed grants build up; two
        /// unclaimed grants leave PendingClaimCount at 2. In both cases progress goes back to 0, so
        /// a streak starts over, and the analytics event is logged before the write.
        /// </summary>
        private Task GrantAchievement(string achievementKey, AchievementEntry achievementEntry)
        {
            if (achievementEntry == null)
            {
                var achievementEntryToInsert = new AchievementEntry
                {
                    Key = achievementKey,
                    LastUpdatePeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day),
                    LastAchievedPeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day),
                    AchievingProgressValue = 0,
                    CurrentLevel = 1,
                    PendingClaimCount = 1,
                    Version = 0
                };
                LogAchievementGrantedEvent(achievementEntryToInsert);
                return _achievementsRepository.InsertAchievementEntry(achievementEntryToInsert);
            }
            else
            {
                achievementEntry.LastUpdatePeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                achievementEntry.LastAchievedPeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                achievementEntry.AchievingProgressValue = 0;
                achievementEntry.CurrentLevel++;
                achievementEntry.PendingClaimCount++;
                achievementEntry.Version++;

                LogAchievementGrantedEvent(achievementEntry);
                return _achievementsRepository.UpdateAchievementEntry(achievementEntry);
            }
        }

        /// <summary>
        /// A first progressed day inserts progress 1 with no level or claim. Later days add one and
        /// stamp today's date, which the next day's evaluator reads as a one-day gap.
        /// </summary>
        private Task IncrementAchievementProgress(string achievementKey, AchievementEntry achievementEntry)
        {
            if (achievementEntry == null)
            {
                var achievementEntryToInsert = new AchievementEntry
                {
                    Key = achievementKey,
                    LastUpdatePeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day),
                    LastAchievedPeriodDate = null,
                    AchievingProgressValue = 1,
                    CurrentLevel = 0,
                    PendingClaimCount = 0,
                    Version = 0
                };
                return _achievementsRepository.InsertAchievementEntry(achievementEntryToInsert);
            }
            else
            {
                achievementEntry.LastUpdatePeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                achievementEntry.AchievingProgressValue++;
                achievementEntry.Version++;

                return _achievementsRepository.UpdateAchievementEntry(achievementEntry);
            }
        }

        /// <summary>
        /// Used after a streak broke: today becomes day 1 of a new streak, while level and pending
        /// claims are kept. A missing entry is inserted exactly as IncrementAchievementProgress
        /// would insert it.
        /// </summary>
        private Task RestartAchievementProgress(string achievementKey, AchievementEntry achievementEntry)
        {
            if (achievementEntry == null)
            {
                var achievementEntryToInsert = new AchievementEntry
                {
                    Key = achievementKey,
                    LastUpdatePeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day),
                    LastAchievedPeriodDate = null,
                    AchievingProgressValue = 1,
                    CurrentLevel = 0,
                    PendingClaimCount = 0,
                    Version = 0
                };
                return _achievementsRepository.InsertAchievementEntry(achievementEntryToInsert);
            }
            else
            {
                achievementEntry.LastUpdatePeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                achievementEntry.AchievingProgressValue = 1;
                achievementEntry.Version++;

                return _achievementsRepository.UpdateAchievementEntry(achievementEntry);
            }
        }

        /// <summary>
        /// The settings flag records that claims are waiting. The message is sent with the sender
        /// typed as IAchievementsEvaluator, which is the sender type MessagingCenter subscribers
        /// must use to receive it.
        /// </summary>
        private void NotifyAchievementGranted()
        {
            AppHelpers.StaticValues.Settings.HasPendingClaimAchievements = true;
            MessagingCenter.Send(this as IAchievementsEvaluator, "OnAchievementGranted");
        }

        /// <summary>
        /// Analytics errors are caught and passed to exception logging, so a logging failure does
        /// not stop the grant from being written.
        /// </summary>
        private void LogAchievementGrantedEvent(AchievementEntry achievementEntry)
        {
            try
            {
                _analyticsEventLogger.LogAchievementGranted(achievementEntry.ToFriendlyShortDescription());
            }
            catch (Exception ex)
            {
                ex.LogException("AnalyticsReporting").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The claim itself is left to whoever subscribes to this message; nothing else changes
        /// here.
        /// </summary>
        private void ClaimRewardNotificationTapped(object obj)
        {
            MessagingCenter.Send(this as IAchievementsEvaluator, "OnActionNotificationClaimRewardTapped");
        }
    }
}
