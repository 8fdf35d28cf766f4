/*
 * Holds the message names used with Xamarin.Forms MessagingCenter for media player controls, quick
 * settings, playlist editor events, achievements, rewards, ad-free time and loop purchase. Each
 * value comes from nameof, so it is exactly the constant's name and follows it when the constant
 * is renamed in code. A sender or subscriber that types the string by hand would stop matching
 * after such a rename.
 */
namespace Welrazo.Helpers
{
    public static class MessagingCenterMessageNames
    {
        /// <summary>
        /// A sender and its subscribers must use the same name, and with MessagingCenter also the
        /// same sender and argument types, or the message is not delivered.
        /// </summary>
        public const string OnMediaPlayerPageAppearing = nameof(OnMediaPlayerPageAppearing);
        public const string OnMediaPlayerRewind = nameof(OnMediaPlayerRewind);
        public const string OnMediaPlayerForward = nameof(OnMediaPlayerForward);
        public const string OnMediaPlayerSeek = nameof(OnMediaPlayerSeek);
        public const string OnMediaPlayerPlayStop = nameof(OnMediaPlayerPlayStop);
        public const string OnMediaPlayerIncreasePlaybackSpeed = nameof(OnMediaPlayerIncreasePlaybackSpeed);
        public const string OnMediaPlayerDecreasePlaybackSpeed = nameof(OnMediaPlayerDecreasePlaybackSpeed);
        public const string OnQuickSettingsMenuChanging = nameof(OnQuickSettingsMenuChanging);
        public const string OnQuickSettingsValuesChange = nameof(OnQuickSettingsValuesChange);
        public const string OnPlaylistEditorMetronomeSequenceDeleted = nameof(OnPlaylistEditorMetronomeSequenceDeleted);
        public const string OnPlaylistEditorMetronomeMarkerDeleted = nameof(OnPlaylistEditorMetronomeMarkerDeleted);
        public const string OnPlaylistEditorMetronomeSequenceTapped = nameof(OnPlaylistEditorMetronomeSequenceTapped);
        public const string OnPlaylistEditorMetronomeMarkerTapped = nameof(OnPlaylistEditorMetronomeMarkerTapped);
        public const string OnPlaylistEditorAudioTrackMetronomeSettingsTapped = nameof(OnPlaylistEditorAudioTrackMetronomeSettingsTapped);
        public const string OnPlaylistEditorAudioTrackMetronomeSetupFramesOffsetTapped = nameof(OnPlaylistEditorAudioTrackMetronomeSetupFramesOffsetTapped);
        public const string OnPlaylistEditorAudioTrackMetronomeDetachingFinished = nameof(OnPlaylistEditorAudioTrackMetronomeDetachingFinished);
        public const string OnActionNotificationClaimRewardTapped = nameof(OnActionNotificationClaimRewardTapped);
        public const string OnAchievementGranted = nameof(OnAchievementGranted);
        public const string OnAchievementsClaimed = nameof(OnAchievementsClaimed);
        /// <summary>
        /// Ad-free time has three separate messages (granted, purchased and forever purchased), so
        /// a subscriber to one is not told about the others.
        /// </summary>
        public const string OnAdFreeTimeGranted = nameof(OnAdFreeTimeGranted);
        public const string OnAdFreeTimePurchased = nameof(OnAdFreeTimePurchased);
        public const string OnAdFreeTimeForeverPurchased = nameof(OnAdFreeTimeForeverPurchased);
        public const string OnPurchaseLoopDialogOpenPlaylistRequested = nameof(OnPurchaseLoopDialogOpenPlaylistRequested);
    }
}
