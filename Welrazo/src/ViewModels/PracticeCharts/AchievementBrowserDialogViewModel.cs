/*
 * Shows one achievement in a dialog: its fixed text, image and point reward, plus values worked
 * out on each read from an AchievementEntry and today's practice chart sum. Level, pending claims,
 * last-achieved date and progress keep no state of their own. The setter of
 * OtherAchievementsToClaimCount raises change notifications for them so that bound views re-read
 * them. The injected requirement service computes progress. The constructor stores every value
 * directly and raises no notifications.
 */
using System;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeCharts.Models;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeCharts
{
    public class AchievementBrowserDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only by AchievingProgress to turn the key, entry and today's sum into a progress
        /// fraction.
        /// </summary>
        private readonly IAchievementRequirementService _achievementRequirementService;

        // Raw data
        private string _key;
        private string _name;
        private string _description;
        private int _welrazoPointsReward;
        private FileImageSource _image;
        private AchievementEntry _achievementEntry;
        private int _todayPracticeChartsSum;
        private int _otherAchievementsToClaimCount;
        private bool _isWatermarkVisible;

        public string Key
        {
            get => _key;
            set
            {
                _key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        public FileImageSource Image
        {
            get => _image;
            set
            {
                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string LocalizedLastAchievedPeriodDate
        {
            get
            {
                // A missing entry gives null here, and that null is returned unchanged below.
                string lastAchievedPeriodDate = _achievementEntry?.LastAchievedPeriodDate;
                // Only an 8-character period string is parsed and formatted with the current
                // culture's short date pattern "d". Any other value, including empty, is shown
                // exactly as stored.
                if (!string.IsNullOrEmpty(lastAchievedPeriodDate) && lastAchievedPeriodDate.Length == 8)
                {
                    return DateTimeExtensions.FromPeriodString(lastAchievedPeriodDate).ToString("d");
                }

                return lastAchievedPeriodDate;
            }
        }

        /// <summary>
        /// Recomputed through the service on every get, using whatever _key, entry and sum are held
        /// at that moment.
        /// </summary>
        public double AchievingProgress => _achievementRequirementService.CalculateAchievementProgress(_key, _achievementEntry, _todayPracticeChartsSum);

        /// <summary>
        /// Scales the fraction for display, so a progress of 0.35 reads as 35.0.
        /// </summary>
        public double AchievingProgressPercentage => AchievingProgress * 100.0;

        /// <summary>
        /// With no entry the level is 0, which makes IsAlreadyAchieved false.
        /// </summary>
        public int CurrentLevel => _achievementEntry?.CurrentLevel ?? 0;

        /// <summary>
        /// With no entry there are 0 pending claims, so the multiplier text below never shows.
        /// </summary>
        public int PendingClaimCount => _achievementEntry?.PendingClaimCount ?? 0;

        public bool IsAlreadyAchieved => CurrentLevel > 0;

        /// <summary>
        /// Compares the stored period string with today's period string at day resolution. With no
        /// entry the left side is null, so the comparison fails against any non-null period string.
        /// </summary>
        public bool IsAchievedToday => _achievementEntry?.LastAchievedPeriodDate == DateTimeExtensions.AsPeriodString(DateTime.Now, DateTimePeriodResolution.Day);

        public AchievementEntry SourceAchievementEntry => _achievementEntry;

        public int WelrazoPointsReward
        {
            get => _welrazoPointsReward;
            set
            {
                _welrazoPointsReward = value;
                OnPropertyChanged(nameof(WelrazoPointsReward));
                // The multiplier text includes the reward value, so it has to be re-read whenever
                // the reward changes.
                OnPropertyChanged(nameof(WelrazoPointsRewardWithMultiplier));
            }
        }

        public string WelrazoPointsRewardWithMultiplier
        {
            get
            {
                // The text only gains a multiplier while claiming with more than one pending
                // claim. With 3 pending claims and a reward of 50 it reads "3 x 50 CP". Otherwise
                // it reads "50 CP".
                if (IsClaimingReward && PendingClaimCount > 1)
                {
                    return $"{PendingClaimCount} x {WelrazoPointsReward} CP";
                }

                return $"{WelrazoPointsReward} CP";
            }
        }

        public int OtherAchievementsToClaimCount
        {
            get => _otherAchievementsToClaimCount;
            set
            {
                // The count drives IsClaimingReward, which decides the multiplier text.
                _otherAchievementsToClaimCount = value;
                OnPropertyChanged(nameof(OtherAchievementsToClaimCount));
                OnPropertyChanged(nameof(IsClaimingReward));
                OnPropertyChanged(nameof(WelrazoPointsRewardWithMultiplier));
                // Level, date and achieved-today are read from the entry held here. Raising them
                // alongside the count makes bound views pick up the entry's current values.
                OnPropertyChanged(nameof(CurrentLevel));
                OnPropertyChanged(nameof(LocalizedLastAchievedPeriodDate));
                OnPropertyChanged(nameof(IsAchievedToday));
            }
        }

        /// <summary>
        /// Any positive count puts the dialog in claiming mode. Zero or a negative count does not.
        /// </summary>
        public bool IsClaimingReward => (_otherAchievementsToClaimCount > 0);

        public bool IsWatermarkVisible
        {
            get => _isWatermarkVisible;
            set
            {
                _isWatermarkVisible = value;
                OnPropertyChanged(nameof(IsWatermarkVisible));
            }
        }

        public AchievementBrowserDialogViewModel(
            IAchievementRequirementService achievementRequirementService,
            string key,
            string name,
            string description,
            FileImageSource image,
            int welrazoPointsReward,
            AchievementEntry achievementEntry,
            int todayPracticeChartsSum,
            int pendingClaimCount = 0)
        {
            _achievementRequirementService = achievementRequirementService;
            _key = key;
            _name = name;
            _description = description;
            _image = image;
            _welrazoPointsReward = welrazoPointsReward;
            _achievementEntry = achievementEntry;
            _todayPracticeChartsSum = todayPracticeChartsSum;
            // The optional pendingClaimCount parameter fills the other-achievements count, not the
            // entry's own PendingClaimCount.
            _otherAchievementsToClaimCount = pendingClaimCount;
            _isWatermarkVisible = false;
        }
    }
}
