/*
 * Builds the app's multi-page tutorial dialogs, with one factory method per topic. Each method
 * first composes every page body as a formatted string made of normal segments and bold segments
 * drawn in an accent color. It then creates a TutorialTemplateDialog and adds pages, each pairing
 * a localized title, one of those bodies and an image file name. The colors and font size are read
 * once from the application resources and shared by all methods. Every call returns a new, fully
 * populated dialog, and nothing is cached between calls.
 */
using Welrazo.AnimatedDialogs;
using Welrazo.Strings;
using FormsHelper.Utils;
using System;
using Xamarin.Forms;

namespace Welrazo.Helpers
{
    /// <summary>
    /// Holds no mutable state: the three fields are set once and only read, so the factory methods
    /// can be called in any order and as often as needed.
    /// </summary>
    public static class TutorialDialogsFactory
    {
        #region Fields

        /// <summary>
        /// Static readonly initializers run when the class is first used, so Application.Current
        /// must already be set and must hold "FontAccentedWhite", "FontWhite" and
        /// "LabelSmallFontSize"; if a lookup or cast fails, a TypeInitializationException is thrown
        /// and later uses of the class fail the same way.
        /// </summary>
        private static readonly Color AccentedTextColor = (Color)Application.Current.Resources["FontAccentedWhite"];
        /// <summary>
        /// Passed to every builder constructor; no normal segment is given a color of its own.
        /// </summary>
        private static readonly Color UnaccentedTextColor = (Color)Application.Current.Resources["FontWhite"];
        private static readonly double SmallFontSize = Convert.ToDouble(Application.Current.Resources["LabelSmallFontSize"]);

        #endregion

        #region Methods

        /// <summary>
        /// Creates the seven-page welcome tour; isDialogSkippingConfirmed is handed unchanged to
        /// the dialog constructor, so its effect is decided inside TutorialTemplateDialog.
        /// </summary>
        public static TutorialTemplateDialog CreateWelcomeTutorialDialog(bool isDialogSkippingConfirmed)
        {
            // Each builder starts from the small font size and the unaccented color; the resource
            // keys ending in "b" are the bold segments and the only ones given AccentedTextColor,
            // so a page reads as plain text with highlighted phrases set between the plain parts.
            var text01 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome01Welcome01).AppendBoldText(AppResources.TutorialWelcome01Welcome02b, AccentedTextColor).AppendNormalText(AppResources.TutorialWelcome01Welcome03).Build();
            var text02 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome02PracticeMode01).Build();
            var text03 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome03PracticeLoops01).AppendBoldText(AppResources.TutorialWelcome03PracticeLoops02b, AccentedTextColor).AppendNormalText(AppResources.TutorialWelcome03PracticeLoops03).AppendBoldText(AppResources.TutorialWelcome03PracticeLoops04b, AccentedTextColor).AppendNormalText(AppResources.TutorialWelcome03PracticeLoops05).Build();
            var text04 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome04Metronomes01).AppendBoldText(AppResources.TutorialWelcome04Metronomes02b, AccentedTextColor).Build();
            var text05 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome05Recording01).AppendBoldText(AppResources.TutorialWelcome05Recording02b, AccentedTextColor).AppendNormalText(AppResources.TutorialWelcome05Recording03).Build();
            var text06 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendBoldText(AppResources.TutorialWelcome06PracticeCharts01b, AccentedTextColor).AppendNormalText(AppResources.TutorialWelcome06PracticeCharts02).Build();
            var text07 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome07Achievements01).AppendBoldText(AppResources.TutorialWelcome07Achievements02b, AccentedTextColor).Build();

            // Each text variable belongs to the AddPage call in the same position, so adding,
            // removing or reordering a page means changing both the body list above and this list.
            var dialog = new TutorialTemplateDialog(isDialogSkippingConfirmed);
            // The first page uses splash_image.png, while every other image name in this class
            // starts with "tutorial_".
            dialog.AddPage(AppResources.TutorialWelcome01WelcomeTitle, text01, StaticHelpers.GetImageFileName("splash_image.png"));
            dialog.AddPage(AppResources.TutorialWelcome02PracticeModeTitle, text02, StaticHelpers.GetImageFileName("tutorial_0105_practice.png"));
            dialog.AddPage(AppResources.TutorialWelcome03PracticeLoopsTitle, text03, StaticHelpers.GetImageFileName("tutorial_0107_loops.png"));
            dialog.AddPage(AppResources.TutorialWelcome04PracticeModeTitle, text04, StaticHelpers.GetImageFileName("tutorial_0103_playlists.png"));
            dialog.AddPage(AppResources.TutorialWelcome05RecordingTitle, text05, StaticHelpers.GetImageFileName("tutorial_0102_recording.png"));
            dialog.AddPage(AppResources.TutorialWelcome06PracticeChartsTitle, text06, StaticHelpers.GetImageFileName("tutorial_0106_practicecharts.png"));
            dialog.AddPage(AppResources.TutorialWelcome07AchievementsTitle, text07, StaticHelpers.GetImageFileName("tutorial_0501_achievements.png"));

            // The dialog is returned without being shown; displaying it is up to the caller.
            return dialog;
        }

        /// <summary>
        /// Creates the six-page playlist editor tour.
        /// </summary>
        public static TutorialTemplateDialog CreatePlaylistEditorTutorialDialog(bool isDialogSkippingConfirmed)
        {
            // This first body has six segments, normal and bold in turn, ending on a bold one;
            // text02 and text03 have three segments, and the last three bodies are single plain
            // segments.
            var text01 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor01Sequences01).AppendBoldText(AppResources.TutorialPlaylistEditor01Sequences02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor01Sequences03).AppendBoldText(AppResources.TutorialPlaylistEditor01Sequences04b, AccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor01Sequences05).AppendBoldText(AppResources.TutorialPlaylistEditor01Sequences06b, AccentedTextColor).Build();
            var text02 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor02Markers01).AppendBoldText(AppResources.TutorialPlaylistEditor02Markers02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor02Markers03).Build();
            // This page's body and title come from the TutorialWelcome04AudioPrompter resource
            // keys, so editing those strings also changes this page.
            var text03 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialWelcome04AudioPrompter01).AppendBoldText(AppResources.TutorialWelcome04AudioPrompter02b, AccentedTextColor).AppendNormalText(AppResources.TutorialWelcome04AudioPrompter03).Build();
            var text04 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor03Example01).Build();
            var text05 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor04AudioTrack01).Build();
            var text06 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPlaylistEditor05Plus01).Build();

            // Pages five and six both show tutorial_0204_audiotrack.png, so replacing that image
            // affects two pages.
            var dialog = new TutorialTemplateDialog(isDialogSkippingConfirmed);
            dialog.AddPage(AppResources.TutorialPlaylistEditor01SequencesTitle, text01, StaticHelpers.GetImageFileName("tutorial_0201_metronomes.png"));
            dialog.AddPage(AppResources.TutorialPlaylistEditor02MarkersTitle, text02, StaticHelpers.GetImageFileName("tutorial_0202_markers.png"));
            dialog.AddPage(AppResources.TutorialWelcome04AudioPrompterTitle, text03, StaticHelpers.GetImageFileName("tutorial_0104_markers.png"));
            dialog.AddPage(AppResources.TutorialPlaylistEditor03ExampleTitle, text04, StaticHelpers.GetImageFileName("tutorial_0203_sequences.png"));
            dialog.AddPage(AppResources.TutorialPlaylistEditor04AudioTrackTitle, text05, StaticHelpers.GetImageFileName("tutorial_0204_audiotrack.png"));
            dialog.AddPage(AppResources.TutorialPlaylistEditor05PlusTitle, text06, StaticHelpers.GetImageFileName("tutorial_0204_audiotrack.png"));

            return dialog;
        }

        /// <summary>
        /// Creates the five-page practice charts tour; its first page shares
        /// tutorial_0106_practicecharts.png with the welcome tour's sixth page.
        /// </summary>
        public static TutorialTemplateDialog CreatePracticeChartsTutorialDialog(bool isDialogSkippingConfirmed)
        {
            // Only the first and last bodies are single plain segments; text02 and text03 have
            // five segments each, normal and bold in turn, starting and ending with normal text.
            var text01 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts01Statistics01).Build();
            var text02 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts02TempoOverview01).AppendBoldText(AppResources.TutorialPracticeCharts02TempoOverview02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts02TempoOverview03).AppendBoldText(AppResources.TutorialPracticeCharts02TempoOverview04b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts02TempoOverview05).Build();
            var text03 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts03TimelineOverview01).AppendBoldText(AppResources.TutorialPracticeCharts03TimelineOverview02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts03TimelineOverview03).AppendBoldText(AppResources.TutorialPracticeCharts03TimelineOverview04b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts03TimelineOverview05).Build();
            var text04 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts04CloudBackup01).AppendBoldText(AppResources.TutorialPracticeCharts04CloudBackup02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts04CloudBackup03).Build();
            var text05 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeCharts04Share01).Build();

            var dialog = new TutorialTemplateDialog(isDialogSkippingConfirmed);
            dialog.AddPage(AppResources.TutorialPracticeCharts01StatisticsTitle, text01, StaticHelpers.GetImageFileName("tutorial_0106_practicecharts.png"));
            dialog.AddPage(AppResources.TutorialPracticeCharts02TempoOverviewTitle, text02, StaticHelpers.GetImageFileName("tutorial_0402_tempo.png"));
            dialog.AddPage(AppResources.TutorialPracticeCharts03TimelineOverviewTitle, text03, StaticHelpers.GetImageFileName("tutorial_0403_timeline.png"));
            // The last two pages both use tutorial_0404_appbar.png.
            dialog.AddPage(AppResources.TutorialPracticeCharts04CloudBackupTitle, text04, StaticHelpers.GetImageFileName("tutorial_0404_appbar.png"));
            dialog.AddPage(AppResources.TutorialPracticeCharts04ShareTitle, text05, StaticHelpers.GetImageFileName("tutorial_0404_appbar.png"));

            return dialog;
        }

        /// <summary>
        /// Creates the four-page practice loops tour; the first three bodies have five segments
        /// each, while the fourth has two and ends on a bold segment.
        /// </summary>
        public static TutorialTemplateDialog CreatePracticeLoopsTutorialDialog(bool isDialogSkippingConfirmed)
        {
            var text01 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops01SearchFilter01).AppendBoldText(AppResources.TutorialPracticeLoops01SearchFilter02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops01SearchFilter03).AppendBoldText(AppResources.TutorialPracticeLoops01SearchFilter04b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops01SearchFilter05).Build();
            var text02 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops02VolumeBalance01).AppendBoldText(AppResources.TutorialPracticeLoops02VolumeBalance02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops02VolumeBalance03).AppendBoldText(AppResources.TutorialPracticeLoops02VolumeBalance04b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops02VolumeBalance05).Build();
            var text03 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops03Tempo01).AppendBoldText(AppResources.TutorialPracticeLoops03Tempo02b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops03Tempo03).AppendBoldText(AppResources.TutorialPracticeLoops03Tempo04b, AccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops03Tempo05).Build();
            var text04 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialPracticeLoops04Bonuses01).AppendBoldText(AppResources.TutorialPracticeLoops04Bonuses02b, AccentedTextColor).Build();

            var dialog = new TutorialTemplateDialog(isDialogSkippingConfirmed);
            dialog.AddPage(AppResources.TutorialPracticeLoops01SearchFilterTitle, text01, StaticHelpers.GetImageFileName("tutorial_0601_search.png"));
            dialog.AddPage(AppResources.TutorialPracticeLoops02VolumeBalanceTitle, text02, StaticHelpers.GetImageFileName("tutorial_0602_volumes.png"));
            dialog.AddPage(AppResources.TutorialPracticeLoops03TempoTitle, text03, StaticHelpers.GetImageFileName("tutorial_0603_tempo.png"));
            // This page shows tutorial_0501_achievements.png, the same image used by the welcome
            // tour and the achievements tour.
            dialog.AddPage(AppResources.TutorialPracticeLoops03BonusesTitle, text04, StaticHelpers.GetImageFileName("tutorial_0501_achievements.png"));

            return dialog;
        }

        /// <summary>
        /// Creates the four-page achievements tour; every body starts with normal text and ends
        /// with a bold segment, so none of them closes in the unaccented color.
        /// </summary>
        public static TutorialTemplateDialog CreateAchievementsTutorialDialog(bool isDialogSkippingConfirmed)
        {
            var text01 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialAchievements01Achievements01).AppendBoldText(AppResources.TutorialAchievements01Achievements02b, AccentedTextColor).Build();
            var text02 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialAchievements02WelrazoPoints01).AppendBoldText(AppResources.TutorialAchievements02WelrazoPoints02b, AccentedTextColor).AppendNormalText(AppResources.TutorialAchievements02WelrazoPoints03).AppendBoldText(AppResources.TutorialAchievements02WelrazoPoints04b, AccentedTextColor).Build();
            var text03 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialAchievements03Rewards01).AppendBoldText(AppResources.TutorialAchievements03Rewards02b, AccentedTextColor).AppendNormalText(AppResources.TutorialAchievements03Rewards03).AppendBoldText(AppResources.TutorialAchievements03Rewards04b, AccentedTextColor).Build();
            var text04 = new FormattedStringBuilder(SmallFontSize, UnaccentedTextColor).AppendNormalText(AppResources.TutorialAchievements04MoreRewards01).AppendBoldText(AppResources.TutorialAchievements04MoreRewards02b, AccentedTextColor).AppendNormalText(AppResources.TutorialAchievements04MoreRewards03).AppendBoldText(AppResources.TutorialAchievements04MoreRewards04b, AccentedTextColor).Build();

            var dialog = new TutorialTemplateDialog(isDialogSkippingConfirmed);
            // tutorial_0501_achievements.png appears on this first page and also in the welcome
            // and practice loops tours, so changing it affects all three dialogs.
            dialog.AddPage(AppResources.TutorialAchievements01AchievementsTitle, text01, StaticHelpers.GetImageFileName("tutorial_0501_achievements.png"));
            dialog.AddPage(AppResources.TutorialAchievements02WelrazoPointsTitle, text02, StaticHelpers.GetImageFileName("tutorial_0502_cp.png"));
            dialog.AddPage(AppResources.TutorialAchievements03RewardsTitle, text03, StaticHelpers.GetImageFileName("tutorial_0503_rewards.png"));
            dialog.AddPage(AppResources.TutorialAchievements04MoreRewardsTitle, text04, StaticHelpers.GetImageFileName("tutorial_0504_social.png"));

            return dialog;
        }
        #endregion
    }
}
