/*
 * Holds the string tags attached to reported exceptions, one per area of the app, such as ad
 * timers, camera, tap tempo, cloud operations, loops, licensing, dialogs, sharing, practice
 * tracking, exports and analytics. Each value is identical to its constant's name, so a tag seen
 * in a report leads straight back to the constant. Because the tags are const, their strings are
 * compiled into every caller, so a changed value only takes effect where callers are rebuilt.
 */
namespace Welrazo.ExceptionsReporting
{
    public static class ExceptionTags
    {
        public const string Crash = "Crash";
        public const string StartRestAdsRotator = "StartRestAdsRotator";
        public const string StopRestAdsRotator = "StopRestAdsRotator";
        public const string RestAdsDisplayer = "RestAdsDisplayer";
        public const string RestAdTimer = "RestAdTimer";
        public const string BannerAdTimer = "BannerAdTimer";
        /// <summary>
        /// AesManager has the same name as the IAesManager contract without its leading I.
        /// </summary>
        public const string AesManager = "AesManager";
        public const string QuickChangeCamera = "QuickChangeCamera";
        public const string TapTempo = "TapTempo";
        public const string PlaylistEditor = "PlaylistEditor";
        public const string RefreshCameraViewVisibility = "RefreshCameraViewVisibility";
        public const string AudioTrackPlaybackHeadPosition = "AudioTrackPlaybackHeadPosition";
        public const string CameraException = "CameraException";
        public const string StaticHelperSerialization = "StaticHelperSerialization";

        /// <summary>
        /// The WelrazoCloud tags split cloud failures into one tag per operation, such as
        /// decoding, persisting, uploading, sync and reward claiming.
        /// </summary>
        public const string WelrazoCloudTokenDecoding = "WelrazoCloudTokenDecoding";
        public const string WelrazoCloudPersistingBackup = "WelrazoCloudPersistingBackup";
        public const string WelrazoCloudUploadingBackup = "WelrazoCloudUploadingBackup";
        public const string WelrazoCloudPracticeChartsSynchronization = "WelrazoCloudPracticeChartsSynchronization";
        public const string WelrazoCloudAchievementsSynchronization = "WelrazoCloudAchievementsSynchronization";
        public const string WelrazoCloudRewardClaiming = "WelrazoCloudRewardClaiming";
        public const string WelrazoCloudManagerRequests = "WelrazoCloudManagerRequests";

        /// <summary>
        /// The loops tags cover the loops API manager, its requests, the downloader service and the
        /// browser. WelrazoLoopsApiManagerRequests lacks the Cloud part that
        /// WelrazoCloudLoopsApiManager carries, so a search on one prefix misses the other.
        /// </summary>
        public const string WelrazoCloudLoopsApiManager = "WelrazoCloudLoopsApiManager";
        public const string WelrazoLoopsApiManagerRequests = "WelrazoLoopsApiManagerRequests";
        public const string WelrazoLoopsDownloaderService = "WelrazoLoopsDownloaderService";
        public const string WelrazoLoopsBrowser = "WelrazoLoopsBrowser";

        public const string PurchaseLoopDialog = "PurchaseLoopDialog";
        public const string LoopsDataLanguageProvider = "LoopsDataLanguageProvider";
        public const string LicenseManager = "LicenseManager";

        public const string XamarinBug = "XamarinBug";

        /// <summary>
        /// AnimatedDialogStateManager matches the IAnimatedDialogStateManager contract name without
        /// its I. The three Share tags split sharing failures by content: practice charts,
        /// achievements and recordings.
        /// </summary>
        public const string AnimatedDialogStateManager = "AnimatedDialogStateManager";
        public const string SharePracticeCharts = "SharePracticeCharts";
        public const string ShareAchievements = "ShareAchievements";
        public const string ShareRecording = "ShareRecording";

        public const string PracticeTimeTracker = "PracticeTimeTracker";
        public const string AchievementsEvaluator = "AchievementsEvaluator";
        public const string ActionNotification = "ActionNotification";
        public const string RecordingsBrowser = "RecordingsBrowser";

        public const string ExportingMetronomes = "ExportingMetronomes";

        /// <summary>
        /// The two reporting tags keep failures of the two analytics reporting paths apart, so each
        /// path can be filtered on its own.
        /// </summary>
        public const string AnalyticsReporting = "AnalyticsReporting";
        public const string AppsFlyerReporting = "AppsFlyerReporting";
    }
}
