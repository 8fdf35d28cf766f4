/*
 * Drives the running program through the shared host steps to check sound, hardware keyboard,
 * speech, language, volume and reminder settings. Several tests restart the program on the same
 * data folder with StartOn so that only persisted settings carry over, and OnFreeLicence runs a
 * block on a restart with no ad-free time, restoring it afterwards. Peaks measures the audio the
 * host records into WAV files, then puts volume and balance back so later tests hear full centred
 * sound. The tests share static settings and host collections, so they run in the non-parallel
 * StartTests collection.
 */
using System;
using System.IO;
using System.Linq;
using Android.StandIn;
using AndroidHost;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Helpers;
using Welrazo.Licensing.Features;
using Welrazo.ViewModels;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Sounds, hardware keyboard, speech and misc settings, from the program's start.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class SettingsTests
    {
        [Fact]
        public void QuickTogglesSetVolumeAndBalanceAndAPickedSoundSurvivesRestart()
        {
            var data = StartOnProcessFolder();
            Do("tap [menu]", "tap Settings", "tap Sounds", "tap Woodblock 01", "back", "tap Quick settings");
            TapUntil("Quick volume change", "Quick volume change: on");
            TapUntil("Quick balance change", "Quick balance change: on");
            Do("back", "back", "tap [menu]");
            // TapUntil keeps tapping the quick control until the wanted value shows, so it lands
            // on 50% whatever the value was.
            TapUntil("Metronome volume", "Metronome volume: 50%");
            TapUntil("Sounds balance", "Sounds balance: left");
            Do("tap [menu]");
            var (left, right) = Peaks("tap ic_play_big.png", "tap ic_stop_big.png");
            // At 50% the peak should be about 16384 / 2 = 8192, inside 8000 to 8400; a left
            // balance leaves the right channel silent.
            Assert.InRange(left, 8000, 8400); // the click's full-volume peak is 16384
            Assert.Equal(0, right);

            // A restart on the same folder, so the picked sound can only come back from what was
            // saved.
            StartOn(data);
            Do("tap [menu]", "tap Settings", "tap Sounds");
            var sounds = Program.RunOnMainLoop(() => (MetronomeSoundSettingsViewModel)Top().BindingContext);
            // Single also fails if no sound, or more than one, is marked selected.
            Assert.Equal("Woodblock 01", sounds.PredefinedSounds.Single(s => s.IsSelected).SoundKey);
            Assert.Contains("\"MetronomeSoundKeyForCowbell\":\"Woodblock 01\"", File.ReadAllText(Path.Combine(data, "shared_prefs", "com.welrazo_preferences.json")));
        }

        [Fact]
        public void BoundKeyStartsMetronomeAndFreeLicenceShowsTheGate()
        {
            var data = StartOnProcessFolder();
            Do("tap [menu]", "tap Settings", "tap Hardware keyboard", "tap Start/stop metronome", "key DpadUp");
            Until("wait 0", "Start/stop metronome | DpadUp");
            Do("back", "back");
            Until("wait 0", "[page] Metronome");
            PressUntilShown("DpadUp", "ic_stop_big.png");
            Do("key DpadUp");
            Until("wait 0", "ic_play_big.png");

            OnFreeLicence(data, () =>
            {
                // Waits for the licence limits to drop RemoteController before pressing, so the
                // press meets the gate and not the bound action.
                Until(() => !DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseLimits(false).HasFeature(ProductFeatures.RemoteController));
                PressUntilShown("DpadUp", "[dialog] Premium feature");
                var screen = Screen();
                Assert.Contains("[dialog] Premium feature", screen);
                // The play icon still shows, so no gated press started the metronome.
                Assert.Contains("ic_play_big.png", screen);
                // Each press that reached the page raised a gate of its own: all are closed.
                Close("[dialog] Premium feature", "Ok");
                // The key settings' layout is disabled: a tap on a row binds no key.
                Do("tap [menu]", "tap Settings", "tap Hardware keyboard");
                Until("wait 0.1", "[dialog] Premium feature");
                Close("[dialog] Premium feature", "Ok");
                Do("tap Tap tempo", "key DpadDown");
                // With the row disabled, the pressed key never appears as a binding.
                Assert.DoesNotContain("DpadDown", Screen());
                Do("back", "back");
            });
        }

        [Fact]
        public void SpeechTestIsSpokenAndFreeLicenceDisablesSpeechSettings()
        {
            var data = StartOnProcessFolder();
            // Printed captures what the host prints during the steps, where speech shows up as a
            // "[speech]" line.
            var spoken = Printed(() => Do("tap [menu]", "tap Settings", "tap Speech synthesis", "tap Test speech synthesis"));
            Assert.Contains("[speech] This is a speech synthesis test.", spoken);
            // Off the page, which greets a free licence with a modal dialog when Back returns to it.
            Do("back", "back");
            Until("wait 0", "[page] Metronome");

            OnFreeLicence(data, () =>
            {
                Do("tap [menu]", "tap Settings", "tap Speech synthesis");
                Assert.Contains("[dialog] Premium feature", Screen());
                Do("tap Ok");
                Assert.Contains("[switch, disabled] Read markers:", Screen());
            });
        }

        [Fact]
        public void LanguageAsksForRestartAndIsAppliedAfterIt()
        {
            var data = StartOnProcessFolder();
            Do("tap [menu]", "tap Settings", "tap Miscellaneous", "tap Language", "tap Polski");
            Assert.Contains("[dialog] Restart required", Screen());
            Do("tap No");

            StartOn(data);
            Assert.Equal("pl-PL", Strings.AppResources.Culture.Name);
            // Puts the language back to English, declining the restart again, so later starts on
            // this folder are in English.
            Do("tap [menu]", "tap Settings", "tap Miscellaneous", "tap Language", "tap English", "tap No");
        }

        [Fact]
        public void SettingsPageVolumeAndBalanceApplyToTheTestBar()
        {
            StartOnProcessFolder();
            Do("tap [menu]", "tap Settings", "tap Volume and balance", "slide Metronome volume 75");
            // The balance picker's rows are labelled by the enum's integer value.
            Do("tap Balance", "tap Sounds balance", "tap " + (int)Enums.MetronomeSoundBalance.Right, "tap Volume");
            var (left, right) = Peaks("tap Test metronome volume", "wait 0.1");
            Assert.Equal(0, left);
            // 75% of the full peak 16384 is 12288, inside 12100 to 12500; the right balance
            // silences the left channel.
            Assert.InRange(right, 12100, 12500);
        }

        [Fact]
        public void RebindingAKeyMovesItToTheNewActionOnly()
        {
            StartOnProcessFolder();
            Do("tap [menu]");
            Until("wait 0", "Settings");
            Do("tap Settings");
            Until("wait 0", "Hardware keyboard");
            Do("tap Hardware keyboard");
            Until("wait 0", "Start/stop metronome");
            Do("tap Start/stop metronome", "key DpadUp", "tap Tap tempo", "key DpadUp");
            // Binding DpadUp to Tap tempo cleared it from Start/stop, which now shows None.
            Until("wait 0", "Start/stop metronome | None");
            Do("back", "back");
            Until("wait 0", "[page] Metronome");
            // Taps a quarter of a second apart (a press before the page subscribes to the keys is lost).
            Do("wait 0.5", "key DpadUp", "wait 0.25", "key DpadUp", "wait 0.25", "key DpadUp", "wait 0.25", "key DpadUp");
            Assert.Contains("ic_play_big.png", Screen());
            // Four taps 0.25 s apart give 60 / 0.25 = 240 bpm; delays between the steps only
            // lengthen the gaps, so the range reaches down to 160. The play icon shows the key no
            // longer starts the metronome.
            Assert.InRange(Program.RunOnMainLoop(() => ((Page)((MetronomeTabsPage)((MainPage)Application.Current.MainPage).CurrentPage).CurrentTab).BindingContext as MetronomePageViewModel).Tempo, 160, 240);
        }

        [Fact]
        public void ReminderIsScheduledWhenMainPageGoesAndCancelledWhenDisabled()
        {
            StartOnProcessFolder();
            Do("tap [menu]", "tap Settings", "tap Miscellaneous");
            TapUntil("Practice reminder", "Practice reminder: on");
            var mainPage = Program.RunOnMainLoop(() => (IPageController)Application.Current.MainPage);
            // Hiding and showing the main page is what makes it schedule or cancel the reminder;
            // the lambda returns true only because RunOnMainLoop takes a function.
            var scheduled = Printed(() => Program.RunOnMainLoop(() => { mainPage.SendDisappearing(); mainPage.SendAppearing(); return true; }));
            // The delay prints as days.hh:mm:ss, about two days, allowing one second lost before
            // it is computed.
            Assert.Matches(@"\[alarm\] in (1\.23:59:59|2\.00:00:00)", scheduled);

            TapUntil("Practice reminder", "Practice reminder: off");
            var cancelled = Printed(() => Program.RunOnMainLoop(() => { mainPage.SendDisappearing(); mainPage.SendAppearing(); return true; }));
            Assert.Contains("[alarm cancelled] pl.norvotix.welrazo.practicereminder", cancelled);
            TapUntil("Practice reminder", "Practice reminder: on");

            // The reminder as it fires: the same alarm, due at once.
            Program.RunOnMainLoop(() => { DependencyResolver.GetPracticeReminder().ScheduleNotification(0, Strings.AppResources.PracticeReminderNotificationTitle, ""); return true; });
            Until("wait 0", "[notification 0] Practice reminder: ");
            // The notification is removed under the collection's lock so no later test sees it
            // still shown.
            lock (Host.ShownNotifications)
            {
                Host.ShownNotifications.Remove(0);
            }
        }

        // On the free licence: no ad-free (trial) time left; restored afterwards.
        // The page subscribes to the keys in the background once it shows: a press before that is lost.
        private static void PressUntilShown(string key, string text)
        {
            // At most five presses two seconds apart, stopping early once the text shows; Until
            // then waits for it.
            for (var i = 0; i < 5 && !Shows(text); i++)
            {
                Do("key " + key, "wait 2");
            }
            Until("wait 0", text);
        }

        private static void OnFreeLicence(string data, Action test)
        {
            // Kept so the finally block can restore it even when the test fails.
            var remaining = StaticValues.Settings.RemainingOfflineTimeSeconds;
            SetAdFreeTime(0);
            try
            {
                // The restart reads the zero ad-free time and so starts on the free licence.
                StartOn(data);
                test();
            }
            finally
            {
                SetAdFreeTime(remaining);
            }
        }

        // Opening Settings stops the running ad-free timer, which would write its own count over the new time.
        private static void SetAdFreeTime(int seconds)
        {
            Do("tap [menu]", "tap Settings");
            StaticValues.Settings.RemainingOfflineTimeSeconds = seconds;
            Do("back");
        }

        /// <summary>
        /// The last page on the detail's navigation stack is the one on screen.
        /// </summary>
        private static Page Top() => ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.Last();

        // Plays, stops, and gives each channel's peak in the WAV written; then back to full centred volume.
        private static (int Left, int Right) Peaks(string start, string stop)
        {
            // Sums the sizes of all recorded track files; the lock is held because the host adds
            // to the list while audio plays.
            long Written()
            {
                lock (Host.AudioTrackFiles)
                {
                    return Host.AudioTrackFiles.Sum(f => new FileInfo(f).Length);
                }
            }
            // Output written before the start is the baseline, so only the new second is waited
            // for.
            var before = Written();
            Do(start);
            // Until a second of stereo 16-bit output more is written.
            Until(() => Written() - before >= 176400);
            Do(stop);
            string file;
            lock (Host.AudioTrackFiles)
            {
                // Files of 44 bytes or less hold only the WAV header and no samples.
                file = Host.AudioTrackFiles.Last(f => new FileInfo(f).Length > 44);
            }
            var wav = File.ReadAllBytes(file);
            int left = 0, right = 0;
            // Each four-byte frame holds a 16-bit left sample then a right one; the cast to int
            // before Math.Abs keeps -32768 from overflowing.
            for (var i = 44; i + 3 < wav.Length; i += 4)
            {
                left = Math.Max(left, Math.Abs((int)BitConverter.ToInt16(wav, i)));
                right = Math.Max(right, Math.Abs((int)BitConverter.ToInt16(wav, i + 2)));
            }
            // The sound-set dirty flag is raised along with the reset values.
            StaticValues.Settings.MetronomeSoundVolumePercent = 100;
            StaticValues.Settings.MetronomeSoundBalance = Enums.MetronomeSoundBalance.Center;
            StaticValues.IsMetronomeSoundSetDirty = true;
            return (left, right);
        }
    }
}
