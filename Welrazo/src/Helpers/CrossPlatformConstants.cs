/*
 * Gathers app-wide fixed values used on Android and iOS. They cover storage file and folder names,
 * animation and display timings, corner radii and paddings, and the limits and defaults for tempo,
 * bars, loops and practice mode. They also hold service endpoints, store product ids, unlock and
 * subscription durations, and beat-pattern codes. Several limits come in int and double pairs with
 * equal values, so code of either numeric type can compare against them without casting. As
 * constants, the values are copied into calling code at build time.
 */
namespace Welrazo.Helpers
{
    public static class CrossPlatformConstants
    {
        public const string DbName = "ctpdb.sqlite";

        public const string ErrorLogFileName = "exceptions.json";

        public const string AudioTracksPath = "AudioTracks";
        public const string EmptyAudioTracksPathPlaceholder = "audio";

        public const string ShareContentTempRootDirectory = "share_temp";

        public const int RateAppReminderLaunchCount = 10;

        /// <summary>
        /// This equals the 300 millisecond default of IAnimatedDialogStateManager's open and close
        /// calls, so passing it gives the same timing as leaving the argument out. It is an int
        /// while those parameters are uint, so it needs a cast when passed.
        /// </summary>
        public const int AnimatedDialogAnimationTime = 300;
        public const int ExpandElementAnimationLength = 300;
        public const int SharingWatermarkVisibilityTime = 500;
        public const int ActionNotificationVisibilityTime = 5000;

        /// <summary>
        /// The tablet tempo multiplier dialog is 80 units taller than the phone one, 430 against
        /// 350.
        /// </summary>
        public const double TempoMultiplierDialogHeight = 350;
        public const double TempoMultiplierDialogHeightTablet = 430;
        public const double DefaultDialogHeight = 580;

        public const float ContainerFrameCornerRadius = 16f;
        public const float MetronomeDiodesCornerRadius = 7f;

        public const int RoundedCornersEffectCornerRadius = 16;

        public const double PracticeChartsBarCornerRadius = 8;

        /// <summary>
        /// The default button radius is given as both int and double for APIs that take either; the
        /// iOS value is half of it, 16 against 32.
        /// </summary>
        public const int DefaultButtonCornerRadius = 32;
        public const double DefaultButtonCornerRadiusDouble = 32;
        public const int DefaultButtonCornerRadiusIos = 16;

        public const int SearchBarCornerRadius = 24;

        /// <summary>
        /// Bar padding grows with screen class: 30 on phones, 40 on tablets, 60 on desktops.
        /// </summary>
        public const int PracticeChartsAdjacentBarsPaddingForPhones = 30;
        public const int PracticeChartsAdjacentBarsPaddingForTablets = 40;
        public const int PracticeChartsAdjacentBarsPaddingForDesktops = 60;

        /// <summary>
        /// Tempo limits are 30 and 400, repeated below as doubles with the same values; a change to
        /// one must be matched in its twin.
        /// </summary>
        public const int MaximumTempo = 400;

        public const int MinimumTempo = 30;

        public const double MaximumTempoDouble = 400;

        public const double MinimumTempoDouble = 30;

        public const int MaximumMarkerReadingOffset = 4;

        public const int MaximumCountInLoops = 4;

        public const int MaximumFastForwardRewindAmount = 10;

        public const int MaximumMetronomeBpmChangeStep = 10;

        public const int MinimumFastForwardRewindAmount = 1;

        public const int MinimumMetronomeBpmChangeStep = 1;

        /// <summary>
        /// The tempo multiplier runs from 0.2 to 2 in steps of 0.05: (2 - 0.2) / 0.05 = 36 steps,
        /// giving 37 selectable values. 0.05 has no exact binary double form, so adding steps
        /// repeatedly can drift slightly off this grid.
        /// </summary>
        public const double MaximumTempoMultiplierValue = 2;

        public const double MinimumTempoMultiplierValue = 0.2;

        public const double TempoMultiplierValueStep = 0.05;

        public const float AudioTrackMetronomePlayerAntiDistorsionGain = 0.5f;

        public const int AudioTrackFramesOffsetValueStep = 1000;

        public const int PracticeLoopsBrowserTakeRecordsCount = 10;

        /// <summary>
        /// 180 seconds is three minutes.
        /// </summary>
        public const int PracticeLoopsBrowserActionNotificationThresholdSeconds = 180;

        public const int PracticeLoopsBrowserSearchQueryDelayMilliseconds = 500;

        /// <summary>
        /// 65536 bytes is a 64 KiB buffer for downloading loops in chunks.
        /// </summary>
        public const int PracticeLoopsBinaryChunkDownloadingBufferSize = 65536;

        public const int PracticeLoopsDefaultPreviewBarCount = 8;
        
        public const int PracticeLoopsPreviewFadeInOutDurationMilliseconds = 1000;

        /// <summary>
        /// Bars range from 1 to 24, again with matching int and double forms.
        /// </summary>
        public const int MaximumBars = 24;

        public const int MinimumBars = 1;

        public const double MaximumBarsDouble = 24;

        public const double MinimumBarsDouble = 1;

        public const int TapTempoTapsRequired = 5;

        public const int RandomTempoPreferredDifference = 20;

        /// <summary>
        /// At 99999, this code sits above MaximumLoops (999), so it cannot clash with any loop
        /// count in the 1 to 999 range.
        /// </summary>
        public const int InfiniteLoopsCodeValue = 99999;

        public const int MaximumLoops = 999;

        public const int MinimumLoops = 1;

        public const int DefaultTempo = 120;

        /// <summary>
        /// Together with DefaultBarBase, this gives 8 beats on a base of 8, matching the 8 digits
        /// of DefaultBeatPattern.
        /// </summary>
        public const int DefaultBeatsPerBar = 8;

        public const int DefaultBarBase = 8;

        public const int DefaultLoops = 32;

        public const int DefaultCountInLoops = 0;

        public const int DefaultMetronomeMarkerReadingOffset = 0;

        public const int DefaultFastForwardRewindAmount = 3;

        public const int DefaultMetronomeBpmChangeStep = 1;

        /// <summary>
        /// Each digit is one beat, read with the beat-pattern codes at the end of this class: 3
        /// cowbell, 2 accent, 1 helper, 0 no sound. So 31212121 is a cowbell, then helper and
        /// accent alternating, ending on a helper.
        /// </summary>
        public const string DefaultBeatPattern = "31212121";

        public const int DefaultPracticeModeTempoModifier = 10;

        public const int DefaultPracticeModeTempoModifierTriggerValue = 4;

        public const int DefaultPracticeModeNoteMuterProbability = 25;

        public const int DefaultTempoModifierUnitIndex = 1;

        /// <summary>
        /// The default random tempo bounds, 100 and 200, lie inside the 30 to 400 tempo limits.
        /// </summary>
        public const int DefaultMinimumRandomTempo = 100;

        public const int DefaultMaximumRandomTempo = 200;

        public const int DefaultBarMuteCount = 4;

        public const int DefaultBarMuteTrigger = 4;

        public const int MetronomeMarkerAudioTrackPlayerRewindAmount = 3;

        public const int InternetConnectionGuardInterval = 10000;

        public const int OfflineTimeRewardedVideoBonus = 60;

        public const int PracticeTimeTrackerStoreIntervalSeconds = 6;

        public const string GuidePolishUri = "https://assets.metronome-app.example/guides/guide_pl.pdf";

        public const string GuideEnglishUri = "https://assets.metronome-app.example/guides/guide_en.pdf";

        public const string PrivacyPolicyPolishUrl = "https://metronome-app.example/pl/polityka-prywatnosci/";

        public const string PrivacyPolicyEnglishUrl = "https://metronome-app.example/privacy";

        public const string TermsOfUsePolishUrl = "https://metronome-app.example/pl/warunki-korzystania/";

        public const string TermsOfUseEnglishUrl = "https://metronome-app.example/terms";

        /// <summary>
        /// Both flags are const, so any branch that tests them is fixed at build time.
        /// </summary>
        public const bool IsDebug = false;

        public const bool IsSslValidationEnabled = true;

        public const string WelrazoRestBaseUrl = "https://apiservice.metronome-app.example";

        public const string WelrazoCloudPortalUrl = "https://cloud.metronome-app.example";

        public const string WelrazoCloudBaseUrl = "https://cloudapi.metronome-app.example";

        public const string WelrazoLoopsBaseUrl = "https://loopsapi.metronome-app.example";

        public const string WelrazoLoopsShareBaseUrl = "https://loops.metronome-app.example";

        public const int RestAdsAdDisplayLengthSeconds = 20;

		public const string AndroidAdMobAppId = "YOUR_ANDROID_ADMOB_APP_ID";
		
        public const string IosAdMobAppId = "YOUR_IOS_ADMOB_APP_ID";
		
		/// <summary>
		/// Each product has an iOS id, marked by the Ios suffix, and a separate unsuffixed id. The
		/// forever product's two ids also differ in their last segment, unlimited against forever.
		/// </summary>
		public const string PurchaseForeverProductIdIos = "welrazo.time.unlimited";
		
        public const string WelrazoBasicSubscriptionProductIdIos = "welrazo.subscriptionios.basic";
		
        public const string WelrazoProSubscriptionProductIdIos = "welrazo.subscriptionios.pro";

		public const string PurchaseForeverProductId = "welrazo.time.forever";

        public const string WelrazoBasicSubscriptionProductId = "welrazo.subscription.basic";

        public const string WelrazoProSubscriptionProductId = "welrazo.subscription.pro";

        public const int ForeverUnlockHours = 11111;
		
        /// <summary>
        /// 44640 minutes is 31 × 24 × 60, a month counted at its longest length.
        /// </summary>
        public const int MonthlySubscriptionValidityMinutes = 44640;

        public const int ForeverUnlockWelrazoPointsBonus = 900;

        public const string SupportEmail = "support@metronome-app.example";

        /// <summary>
        /// These codes run in reverse of MetronomeSoundType's numbering (code = 3 − enum value), so
        /// converting between the two needs a mapping rather than a direct cast.
        /// </summary>
        public const int BeatPatternCowbellCode = 3;

        public const int BeatPatternAccentCode = 2; 

        public const int BeatPatternHelperCode = 1; 

        public const int BeatPatternNoSoundCode = 0;

        public const string CustomSoundsDirectoryName = "UserSounds";

        /// <summary>
        /// It is a long to match the long futureMilliseconds parameter of
        /// IPracticeReminder.ScheduleNotification.
        /// </summary>
        public const long PracticeReminderDelay = 172_800_000; // 48h in ms

        /// <summary>
        /// Unlike the nameof-based names in MessagingCenterMessageNames, this message name is a
        /// literal whose value differs from the constant's own name.
        /// </summary>
        public const string MessagingCenterMetronomeDiodeLit = "MetronomeDiodeLit";
    }
}
