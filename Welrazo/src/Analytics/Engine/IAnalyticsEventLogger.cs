/*
 * Declares the contract for reporting app usage to analytics. It covers metronome starts in
 * simple, practice-mode and playlist form, recordings started from each of those three places,
 * page changes, playlist openings, achievements, sharing, premium-dialog taps and completed
 * purchases. The six start and recording methods each also take the current license name and the
 * remaining offline time in seconds.
 */
namespace Welrazo.Analytics.Engine
{
    public interface IAnalyticsEventLogger
    {
        void LogStartSimpleMetronome(string timeSignature, string beatPattern, string currentLicenseName, int remainingOfflineTimeSeconds);

        void LogStartPracticeModeMetronome(string timeSignature, string beatPattern, bool isTempoIncreaseSelected, bool isTempoDecreaseSelected, bool isRandomTempoSelected, bool isMetronomeMuterSelected, bool isMetronomeRandomSoundsMuterSelected, string currentLicenseName, int remainingOfflineTimeSeconds);

        void LogStartPlaylistMetronome(string metronomeType, int metronomeSequencesCount, int metronomeMarkersCount, bool isSpeechSynthesisEnabled, string currentLicenseName, int remainingOfflineTimeSeconds);

        void LogStartRecordingFromSimpleMetronome(bool isAudioOnlyRecording, string currentLicenseName, int remainingOfflineTimeSeconds);

        void LogStartRecordingFromPracticeMode(bool isAudioOnlyRecording, string currentLicenseName, int remainingOfflineTimeSeconds);

        void LogStartRecordingFromPlaylist(bool isAudioOnlyRecording, string currentLicenseName, int remainingOfflineTimeSeconds);

        void LogPageNavigation(string pageClassName);

        void LogPlaylistOpened(int totalMetronomesCount, int metronomesCount, int audioTracksCount, int audioTrackMetronomesCount, int loopsCount);

        void LogAchievementGranted(string achievementFriendlyName);

        void LogAchievementRedeemed(string achievementFriendlyName, int stackedCount);

        /// <summary>
        /// shareId defaults to null, so callers may leave it out when shared content has no
        /// identifier.
        /// </summary>
        void LogUserSharedContent(string shareContentType, string shareMethod, string shareId = null);

        void LogGetWelrazoPremiumDialogActionTapped(GetWelrazoPremiumPromptReason dialogPromptReason);

        /// <summary>
        /// price is a decimal, so currency amounts keep their exact decimal value instead of a
        /// binary floating-point approximation.
        /// </summary>
        void LogSubscriptionPurchaseCompleted(string productId, string subscriptionPeriod, string currencyCode, decimal price);

        void LogInAppPurchaseCompleted(string productId, string currencyCode, decimal price);
    }
}
