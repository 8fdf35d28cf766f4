/*
 * Reports app usage to Firebase Analytics and purchases to AppsFlyer, and is the Android
 * implementation of IAnalyticsEventLogger used by shared code. Each public method packs its
 * arguments into either a Bundle of string parameters or a dictionary of Java objects. It then
 * hands that to one of two private senders. Both senders queue the work on the thread pool, so
 * callers return at once, and they report any exception instead of throwing it. The Firebase
 * instance is created from the Forms context when the first Firebase event is sent and is reused
 * after that, so no setup call is needed before logging.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.ExceptionsReporting;
using DroidContextHolder;
using Firebase.Analytics;
using Java.Util;
using Math = System.Math;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.Analytics.Engine.AnalyticsEventLogger))]

namespace Welrazo.Droid.Analytics.Engine
{
    /// <summary>
    /// Registered through the assembly-level Xamarin.Forms Dependency attribute, so shared code
    /// obtains it from DependencyService rather than constructing it.
    /// </summary>
    public class AnalyticsEventLogger : IAnalyticsEventLogger
    {
        /// <summary>
        /// Parameter keys are shared constants so the three metronome-start and three
        /// recording-start methods report the same keys, letting one event be split by mode in
        /// reports.
        /// </summary>
        private const string MetronomeStartGoogleAnalyticsEventName = "metronome_start";
        private const string MetronomeModeGoogleAnalyticsEventParameterName = "metronome_mode";
        private const string TimeSignatureGoogleAnalyticsEventParameterName = "time_signature";
        private const string BeatPatternGoogleAnalyticsEventParameterName = "beat_pattern";
        private const string RecordingSourceGoogleAnalyticsEventParameterName = "recording_source";
        private const string CurrentLicenseNameGoogleAnalyticsEventParameterName = "current_license";
        private const string RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName = "offline_time_hours";

        /// <summary>
        /// Values for the metronome_mode parameter; one distinguishes each mode's start and
        /// recording events, which otherwise share an event name.
        /// </summary>
        private const string SimpleMetronomeMode = "simple";
        private const string PracticeModeMetronomeMode = "practice_mode";
        private const string PlaylistMetronomeMode = "playlist";

        /// <summary>
        /// Stays null until InitializeAnalyticsIfNotInitialized runs inside the first queued
        /// Firebase event.
        /// </summary>
        private FirebaseAnalytics _firebaseAnalytics;

        public void LogStartSimpleMetronome(string timeSignature, string beatPattern, string currentLicenseName, int remainingOfflineTimeSeconds)
        {
            // Remaining offline time is reported in whole hours, not seconds, to keep the
            // parameter's range of values small.
            var remainingOfflineTimeSecondsHours = RoundSecondsToHours(remainingOfflineTimeSeconds);
            var bundle = new Bundle();
            bundle.PutString(MetronomeModeGoogleAnalyticsEventParameterName, SimpleMetronomeMode);
            bundle.PutString(TimeSignatureGoogleAnalyticsEventParameterName, timeSignature);
            bundle.PutString(BeatPatternGoogleAnalyticsEventParameterName, beatPattern);
            bundle.PutString(CurrentLicenseNameGoogleAnalyticsEventParameterName, currentLicenseName);
            // Every parameter is stored as a string, including numbers, so the hour count is
            // converted with ToString.
            bundle.PutString(RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName, remainingOfflineTimeSecondsHours.ToString());
            // All three start methods use metronome_start; only the metronome_mode value and the
            // mode-specific parameters tell them apart.
            LogGoogleAnalyticsEvent(MetronomeStartGoogleAnalyticsEventName, bundle);
        }

        public void LogStartPracticeModeMetronome(
            string timeSignature,
            string beatPattern,
            bool isTempoIncreaseSelected,
            bool isTempoDecreaseSelected,
            bool isRandomTempoSelected,
            bool isMetronomeMuterSelected,
            bool isMetronomeRandomSoundsMuterSelected,
            string currentLicenseName,
            int remainingOfflineTimeSeconds)
        {
            var remainingOfflineTimeSecondsHours = RoundSecondsToHours(remainingOfflineTimeSeconds);
            // The five practice options become a single space-separated string of 0/1 flags
            // instead of five separate parameters.
            var practiceModeSettingsParameterValue = StringifyPracticeModeSettings(
                isTempoIncreaseSelected,
                isTempoDecreaseSelected,
                isRandomTempoSelected,
                isMetronomeMuterSelected,
                isMetronomeRandomSoundsMuterSelected);
            var bundle = new Bundle();
            bundle.PutString(MetronomeModeGoogleAnalyticsEventParameterName, PracticeModeMetronomeMode);
            bundle.PutString(TimeSignatureGoogleAnalyticsEventParameterName, timeSignature);
            bundle.PutString(BeatPatternGoogleAnalyticsEventParameterName, beatPattern);
            // This key is written only for practice mode, so simple and playlist start events
            // carry no practice_mode_settings.
            bundle.PutString("practice_mode_settings", practiceModeSettingsParameterValue);
            bundle.PutString(CurrentLicenseNameGoogleAnalyticsEventParameterName, currentLicenseName);
            bundle.PutString(RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName, remainingOfflineTimeSecondsHours.ToString());
            LogGoogleAnalyticsEvent(MetronomeStartGoogleAnalyticsEventName, bundle);
        }

        public void LogStartPlaylistMetronome(string metronomeType, int metronomeSequencesCount, int metronomeMarkersCount, bool isSpeechSynthesisEnabled, string currentLicenseName, int remainingOfflineTimeSeconds)
        {
            var remainingOfflineTimeSecondsHours = RoundSecondsToHours(remainingOfflineTimeSeconds);
            var bundle = new Bundle();
            bundle.PutString(MetronomeModeGoogleAnalyticsEventParameterName, PlaylistMetronomeMode);
            bundle.PutString("plst_metronome_type", metronomeType);
            bundle.PutString("plst_metronome_sequences", metronomeSequencesCount.ToString());
            bundle.PutString("plst_metronome_markers", metronomeMarkersCount.ToString());
            // bool.ToString produces "True" or "False", so the parameter holds those words, not
            // 1/0 like the practice settings.
            bundle.PutString("speech_synthesis_enabled", isSpeechSynthesisEnabled.ToString());
            bundle.PutString(CurrentLicenseNameGoogleAnalyticsEventParameterName, currentLicenseName);
            bundle.PutString(RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName, remainingOfflineTimeSecondsHours.ToString());
            LogGoogleAnalyticsEvent(MetronomeStartGoogleAnalyticsEventName, bundle);
        }

        public void LogStartRecordingFromSimpleMetronome(bool isAudioOnlyRecording, string currentLicenseName, int remainingOfflineTimeSeconds)
        {
            var remainingOfflineTimeSecondsHours = RoundSecondsToHours(remainingOfflineTimeSeconds);
            var bundle = new Bundle();
            bundle.PutString(MetronomeModeGoogleAnalyticsEventParameterName, SimpleMetronomeMode);
            // The flag is turned into "audio" or "video" so the recording source is readable in
            // reports.
            bundle.PutString(RecordingSourceGoogleAnalyticsEventParameterName, isAudioOnlyRecording
                ? "audio"
                : "video");
            bundle.PutString(CurrentLicenseNameGoogleAnalyticsEventParameterName, currentLicenseName);
            bundle.PutString(RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName, remainingOfflineTimeSecondsHours.ToString());
            // The three recording methods share this event name and differ only in the
            // metronome_mode value.
            LogGoogleAnalyticsEvent("recording_start", bundle);
        }

        public void LogStartRecordingFromPracticeMode(
            bool isAudioOnlyRecording,
            string currentLicenseName,
            int remainingOfflineTimeSeconds)
        {
            var remainingOfflineTimeSecondsHours = RoundSecondsToHours(remainingOfflineTimeSeconds);
            var bundle = new Bundle();
            bundle.PutString(MetronomeModeGoogleAnalyticsEventParameterName, PracticeModeMetronomeMode);
            bundle.PutString(RecordingSourceGoogleAnalyticsEventParameterName, isAudioOnlyRecording
                ? "audio"
                : "video");
            bundle.PutString(CurrentLicenseNameGoogleAnalyticsEventParameterName, currentLicenseName);
            bundle.PutString(
                RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName,
                remainingOfflineTimeSecondsHours.ToString());
            LogGoogleAnalyticsEvent("recording_start", bundle);
        }

        public void LogStartRecordingFromPlaylist(bool isAudioOnlyRecording, string currentLicenseName, int remainingOfflineTimeSeconds)
        {
            var remainingOfflineTimeSecondsHours = RoundSecondsToHours(remainingOfflineTimeSeconds);
            var bundle = new Bundle();
            bundle.PutString(MetronomeModeGoogleAnalyticsEventParameterName, PlaylistMetronomeMode);
            bundle.PutString(RecordingSourceGoogleAnalyticsEventParameterName, isAudioOnlyRecording
                ? "audio"
                : "video");
            bundle.PutString(CurrentLicenseNameGoogleAnalyticsEventParameterName, currentLicenseName);
            bundle.PutString(RemainingOfflineTimeHoursGoogleAnalyticsEventParameterName, remainingOfflineTimeSecondsHours.ToString());
            LogGoogleAnalyticsEvent("recording_start", bundle);
        }

        public void LogPageNavigation(string pageClassName)
        {
            var bundle = new Bundle();
            // The same class name fills both screen_class and screen_name of the screen_view
            // event.
            bundle.PutString("screen_class", pageClassName);
            bundle.PutString("screen_name", pageClassName);
            LogGoogleAnalyticsEvent("screen_view", bundle);
        }

        public void LogPlaylistOpened(
            int totalMetronomesCount,
            int metronomesCount,
            int audioTracksCount,
            int audioTrackMetronomesCount,
            int loopsCount)
        {
            var bundle = new Bundle();
            // Counts are sent as strings, like every other Bundle value in this class.
            bundle.PutString("total_metronomes", totalMetronomesCount.ToString());
            bundle.PutString("metronomes", metronomesCount.ToString());
            bundle.PutString("audio_tracks", audioTracksCount.ToString());
            bundle.PutString("audio_track_metronomes", audioTrackMetronomesCount.ToString());
            bundle.PutString("loops", loopsCount.ToString());
            LogGoogleAnalyticsEvent("playlist_opened", bundle);
        }

        public void LogAchievementGranted(string achievementFriendlyName)
        {
            var bundle = new Bundle();
            // The friendly name, not a numeric id, is what reports see as achievement_id.
            bundle.PutString("achievement_id", achievementFriendlyName);
            LogGoogleAnalyticsEvent("unlock_achievement", bundle);
        }

        public void LogAchievementRedeemed(
            string achievementFriendlyName,
            int stackedCount)
        {
            var bundle = new Bundle();
            bundle.PutString("achievement_id", achievementFriendlyName);
            bundle.PutString("stacked_count", stackedCount.ToString());
            LogGoogleAnalyticsEvent("achievement_redeemed", bundle);
        }

        public void LogUserSharedContent(string shareContentType, string shareMethod, string shareId = null)
        {
            var bundle = new Bundle();
            bundle.PutString("content_type", shareContentType);
            bundle.PutString("method", shareMethod);
            // item_id is left out entirely when shareId is null or empty, rather than sent blank.
            if (!string.IsNullOrEmpty(shareId))
            {
                bundle.PutString("item_id", shareId);
            }

            LogGoogleAnalyticsEvent("share", bundle);
        }

        public void LogGetWelrazoPremiumDialogActionTapped(
            GetWelrazoPremiumPromptReason dialogPromptReason)
        {
            var bundle = new Bundle();
            // Enum ToString yields the member name, or its number if the value matches no defined
            // member.
            bundle.PutString("prompt_reason", dialogPromptReason.ToString());
            LogGoogleAnalyticsEvent("get_premium_dialog", bundle);
        }

        public void LogSubscriptionPurchaseCompleted(string productId, string subscriptionPeriod, string currencyCode, decimal price)
        {
            // AppsFlyer takes Java objects, so values are boxed as Java.Lang.String and
            // Java.Lang.Float; the decimal price is cast to float for af_revenue.
            var eventValues = new Dictionary<string, Java.Lang.Object>
            {
                {"af_currency", new Java.Lang.String(currencyCode)},
                {"af_revenue", new Java.Lang.Float((float)price)},
                {"af_content_type", new Java.Lang.String(productId)},
            };
            LogAppsFlyerEvent("af_subscribe", eventValues);
        }

        public void LogInAppPurchaseCompleted(string productId, string currencyCode, decimal price)
        {
            var eventValues = new Dictionary<string, Java.Lang.Object>
            {
                {"af_currency", new Java.Lang.String(currencyCode)},
                {"af_revenue", new Java.Lang.Float((float)price)},
                {"af_content_type", new Java.Lang.String(productId)},
            };
            // Sends the same three keys as LogSubscriptionPurchaseCompleted; only the event name
            // differs.
            LogAppsFlyerEvent("af_purchase", eventValues);
        }

        private void InitializeAnalyticsIfNotInitialized()
        {
            // Lazy creation means the Forms context only has to be available when the first
            // Firebase event runs, not when this class is built.
            if (_firebaseAnalytics is null)
            {
                _firebaseAnalytics = FirebaseAnalytics.GetInstance(ContextHolder.FormsContext);
            }
        }

        private void LogGoogleAnalyticsEvent(string eventName, Bundle eventParameters)
        {
            // Task.Run makes logging fire-and-forget: the caller does not wait, and events queued
            // close together may be sent in any order.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Initialization happens inside the try so a failure to get the Firebase
                    // instance is reported like any other logging error.
                    InitializeAnalyticsIfNotInitialized();
                    // A null Bundle still logs the event, just with no parameters.
                    if (!(eventParameters is null))
                    {
                        _firebaseAnalytics.LogEvent(eventName, eventParameters);
                        return;
                    }

                    _firebaseAnalytics.LogEvent(eventName, null);
                }
                catch (Exception exc)
                {
                    // The task returned by LogException is not awaited, so reporting the error
                    // also never blocks or rethrows.
                    exc.LogException("AnalyticsReporting").ConfigureAwait(false);
                }
            });
        }

        private void LogAppsFlyerEvent(
            string eventName,
            Dictionary<string, Java.Lang.Object> eventValues)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Uses the AppsFlyer singleton with the Forms context; unlike Firebase,
                    // nothing is cached in this class.
                    Com.Appsflyer.AppsFlyerLib.Instance.LogEvent(
                        ContextHolder.FormsContext,
                        eventName,
                        eventValues);
                }
                catch (Exception exc)
                {
                    exc.LogException("AppsFlyerReporting").ConfigureAwait(false);
                }
            });
        }

        private static int RoundSecondsToHours(int seconds)
        {
            // Dividing by 3600d keeps the fraction, and Math.Round rounds halves to even: 5400 s
            // gives 1.5, which becomes 2; 9000 s gives 2.5, which also becomes 2; 1800 s gives
            // 0.5, which becomes 0.
            var hours = Math.Round(seconds / 3600d);
            return (int) hours;
        }

        private static string StringifyPracticeModeSettings(
            bool isTempoIncreaseSelected,
            bool isTempoDecreaseSelected,
            bool isRandomTempoSelected,
            bool isMetronomeMuterSelected,
            bool isMetronomeRandomSoundsMuterSelected)
        {
            // Flag order is fixed: increase, decrease, random tempo, muter, random-sounds muter;
            // for example true, false, false, true, false gives "1 0 0 1 0".
            return $"{BoolToInt(isTempoIncreaseSelected)} {BoolToInt(isTempoDecreaseSelected)} {BoolToInt(isRandomTempoSelected)} {BoolToInt(isMetronomeMuterSelected)} {BoolToInt(isMetronomeRandomSoundsMuterSelected)}";
        }

        /// <summary>
        /// Returns a string "1" or "0" so it can go straight into the interpolated settings string.
        /// </summary>
        private static string BoolToInt(bool value)
        {
            if (value)
            {
                return "1";
            }

            return "0";
        }
    }
}
