/*
 * Application object for a Xamarin.Forms metronome app. The constructor seeds sample playlists and
 * beat patterns and hands the primary colours to the custom renderers. OnStart and OnResume then
 * apply the chosen language, start ads, fill the shared Resources dictionary in a fixed order
 * (font sizes, control sizes, colours, styles, safe-area insets) and launch background work. A
 * store purchase check runs on a thread-pool thread: it grants lifetime ad-free time or completes
 * practice-loop purchases, feeds the license manager, and can be switched off through a volatile
 * flag. Camera discovery and default recording settings are awaited before MainPage is built, and
 * the launch-parameter task, last start time and the sleep and resume events are exposed to the
 * rest of the app.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting.Models;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.Repositories;
using Welrazo.Strings;
using FormsHelper.Controls;
using Shared.CameraControl.Interfaces;
using Shared.CustomRenderers;
using Shared.CustomRenderers.GlobalConfiguration;
using Shared.FilePicker;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.PracticeLoops;
using Welrazo.Licensing;
using Welrazo.RestAds.Providers;
using Shared.Billing.Abstractions;
using Shared.Billing.Extensions;

namespace Welrazo
{
    public partial class App : Application
    {
        /// <summary>
        /// Volatile because it is written from the UI side through SuppressAppPurchasesChecking and
        /// read by CheckOutsideAppPurchases on a thread-pool thread.
        /// </summary>
        private volatile bool _isCheckingPurchasesSuppressed = false;

        /// <summary>
        /// Null when the app is created without a launch-parameter task, or after
        /// CleanReadLaunchParametersTask.
        /// </summary>
        private Task<AppLaunchParameter> _readLaunchParametersTask;
        /// <summary>
        /// Consumers read the task through this property and await it themselves, since nothing in
        /// this class awaits it. It returns null when no task was given to the constructor or after
        /// CleanReadLaunchParametersTask, so callers must check for null before awaiting.
        /// </summary>
        public Task<AppLaunchParameter> ReadLaunchParametersTask => _readLaunchParametersTask;

        /// <summary>
        /// Holds DateTime.Now from the end of the latest OnStart or OnResume and stays
        /// DateTime.MinValue until the first of them runs. It is local time, and
        /// BuildCurrentApplicationState subtracts it from DateTime.Now, also local, so both sides
        /// of the subtraction use the same clock.
        /// </summary>
        private DateTime _applicationLastStartedDate;
        /// <summary>
        /// Read-only view of the field. Only OnStart and OnResume write it.
        /// </summary>
        public DateTime ApplicationLastStartedDate => _applicationLastStartedDate;

        /// <summary>
        /// Raised first in OnSleep, with the App as sender and null event arguments, so handlers
        /// must not read members of the arguments parameter.
        /// </summary>
        public event EventHandler OnAppSleep;

        /// <summary>
        /// Raised from OnResume only, never from OnStart, and also with null event arguments.
        /// </summary>
        public event EventHandler OnAppResume;

        /// <summary>
        /// The launch-parameter task is optional and defaults to null. The constructor works
        /// synchronously on the database and on Resources, so a failure while inserting sample data
        /// or reading the primary colours surfaces here, before OnStart ever runs.
        /// </summary>
        public App(Task<AppLaunchParameter> readLaunchParametersTask = null)
        {
            // InitializeComponent loads App.xaml resources. ConfigureColors reads "Primary",
            // "PrimaryDark" and "PrimaryLight" from them, so it must run after this call.
            InitializeComponent();
            // Sample data is written in the constructor, before OnStart.
            // DefaultFillEmptyBeatPatterns runs inside it, so every stored sequence has a beat
            // pattern before any page loads.
            CreateSamplePlaylistIfNotExists();
            // ConfigureColors reads only Primary, PrimaryDark and PrimaryLight, none of which
            // InitializeResourceDictionaryColors adds. The renderer colours therefore do not
            // depend on the Dark or Light theme setting.
            ConfigureColors();

            // Restates the field initializer, so a new App starts with purchase checking enabled.
            _isCheckingPurchasesSuppressed = false;
            // The task is only stored here. The constructor neither starts it nor awaits it.
            _readLaunchParametersTask = readLaunchParametersTask;
        }

        /// <summary>
        /// Runs once per process launch, after the constructor, on the UI thread. The steps run in
        /// this order: locale, ads, resources, a background purchase check, a blocking camera
        /// setup, log upload, the rate counter, MainPage, and finally the start time.
        /// </summary>
        protected override void OnStart()
        {
            // The culture is set first so that localized text read later in OnStart, such as the
            // camera names used by the scan and the text MainPage builds, comes in the chosen
            // language.
            ConfigureLocale();
            // Ad setup is requested on every start and every resume. This class keeps no record of
            // whether it already ran.
            InitializeAds();

            // Order matters. Fonts and colours must be in Resources before styles, because
            // InitializeResourceDictionaryStyles reads "LabelSmallFontSize",
            // "LabelMediumFontSize", "LabelLargeFontSize", "FontWhite", "MetronomeButton" and
            // "MetronomeDarkerFirst" by key and casts them. A missing key throws.
            InitializeResourceDictionaryFontSizes();
            InitializeResourceDictionaryControlSizes();
            InitializeResourceDictionaryColors();
            InitializeResourceDictionaryStyles();
            // No style in InitializeResourceDictionaryStyles reads the insets, so their position
            // after the styles does not affect any style built here.
            InitializeResourceDictionarySafeAreaInsets();

            #pragma warning disable CS4014
            Task.Run(async () => { await CheckOutsideAppPurchases(); });
            #pragma warning restore CS4014

            // This blocks the UI thread until the camera scan and the recording defaults are
            // finished, so recording settings exist before MainPage is built below. The work runs
            // on a thread-pool thread with no UI synchronization context, so waiting on it here
            // cannot deadlock on continuations that need the UI thread. An exception from either
            // step comes out of Wait as an AggregateException and stops OnStart.
            Task.Run(async () =>
            {
                // The scan must come first, because DefaultRecordingSettingsIfNotDefaultedAlready
                // does nothing until the scan has set IsDeviceCameraSetupScanned. On a first
                // launch both do real work in the same call. On later launches both usually return
                // after their first settings check.
                await ScanDeviceCamerasIfNotScannedAlready().ConfigureAwait(false);
                // Defaults are picked from the cameras and parameters that the scan just stored,
                // not from a new device query.
                await DefaultRecordingSettingsIfNotDefaultedAlready().ConfigureAwait(false);
            }).Wait();
            
            // Log sending starts only after the blocking camera work has finished. It then runs
            // alongside the rest of OnStart, and the lambda returns as soon as sending has begun.
            Task.Run(() =>
            {
                SendErrorLogsIfPresent();
            });
            
            // The counter stops at 10. Each start and each resume below 10 adds one.
            if (StaticValues.Settings.RateAppReminderLaunchCounter < 10)
            {
                // The counter is raised here and again in OnResume, so starts and resumes count
                // alike toward the cap. With the counter at 9, one more start makes it 10, and
                // after that neither starts nor resumes change it.
                StaticValues.Settings.RateAppReminderLaunchCounter++;
            }

            // MainPage is created after the blocking camera step and after every resource key
            // above exists, so the page can resolve the keyed styles and colours from the first
            // layout pass.
            MainPage = new MainPage();

            // The start time is taken after MainPage exists. BuildCurrentApplicationState measures
            // session length from here or from the last resume, not from process launch.
            _applicationLastStartedDate = DateTime.Now;
        }

        /// <summary>
        /// Unlike OnStart, this neither rescans cameras nor creates a new MainPage, so the existing
        /// page tree stays. It re-applies locale and ads, starts a new purchase check and log
        /// upload, raises the counter, raises the resume event and resets the start time.
        /// </summary>
        protected override void OnResume()
        {
            // Re-applied on each resume, so a language chosen in settings takes effect for text
            // loaded after this point. Text already on screen is not re-read by this call.
            ConfigureLocale();
            // Ads are initialized again on each resume, with the same app ID chosen by runtime
            // platform.
            InitializeAds();

            // Each Initialize method adds only the keys that are not yet present. On resume these
            // calls change nothing already in Resources, so a theme or idiom value stays as it was
            // first written.
            InitializeResourceDictionaryFontSizes();
            InitializeResourceDictionaryControlSizes();
            InitializeResourceDictionaryColors();
            InitializeResourceDictionaryStyles();
            InitializeResourceDictionarySafeAreaInsets();

            #pragma warning disable CS4014
            // Each resume starts an independent check, unless SuppressAppPurchasesChecking is in
            // effect. Nothing here waits for or cancels a check started earlier.
            Task.Run(async () => { await CheckOutsideAppPurchases(); });
            #pragma warning restore CS4014

            // As in OnStart, the lambda only starts the send and returns.
            Task.Run(() =>
                {
                    SendErrorLogsIfPresent();
                }
            );

            // Same cap as OnStart. Once the counter reaches 10, resuming no longer changes it.
            if (StaticValues.Settings.RateAppReminderLaunchCounter < 10)
            {
                StaticValues.Settings.RateAppReminderLaunchCounter++;
            }

            // The resume event is raised after the locale and resources have been re-applied, so
            // handlers see the current culture.
            OnAppResume?.Invoke(this, null);

            // Resetting the start time here makes SessionLengthTotalSeconds measure from the last
            // resume. A session interrupted by sleep is therefore counted in separate parts.
            _applicationLastStartedDate = DateTime.Now;
        }

        /// <summary>
        /// Only raises OnAppSleep and updates the banner. The purchase check, start time and rate
        /// counter are left alone until the next resume.
        /// </summary>
        protected override void OnSleep()
        {
            OnAppSleep?.Invoke(this, null);
            
            // The sleep event is raised before the banner visibility changes, so handlers still
            // see the page as it was.
            StaticHelpers.SetBannerAdVisibility(MainPage, true, 50);
        }

        /// <summary>
        /// Automatic and any unlisted language both use the device locale. Every other value maps
        /// to one fixed culture.
        /// </summary>
        private void ConfigureLocale()
        {
            // Each fixed language maps to one regional culture name passed to CultureInfo; for
            // example, Portuguese always becomes pt-PT. Only AppResources.Culture is set, and the
            // thread cultures are left unchanged.
            switch (StaticValues.Settings.ApplicationLanguage)
            {
                case ApplicationLanguage.Automatic:
                    // The device locale comes from the platform localization service, so the
                    // result follows the system settings at the moment of each start or resume.
                    Strings.AppResources.Culture = DependencyResolver.GetLocalization().GetCurrentLocale();
                    break;
                case ApplicationLanguage.Polish:
                    Strings.AppResources.Culture = new CultureInfo("pl-PL");
                    break;
                case ApplicationLanguage.English:
                    Strings.AppResources.Culture = new CultureInfo("en-US");
                    break;
                case ApplicationLanguage.German:
                    Strings.AppResources.Culture = new CultureInfo("de-DE");
                    break;
                case ApplicationLanguage.French:
                    Strings.AppResources.Culture = new CultureInfo("fr-FR");
                    break;
                case ApplicationLanguage.Russian:
                    Strings.AppResources.Culture = new CultureInfo("ru-RU");
                    break;
                case ApplicationLanguage.Spanish:
                    Strings.AppResources.Culture = new CultureInfo("es-ES");
                    break;
                case ApplicationLanguage.Italian:
                    Strings.AppResources.Culture = new CultureInfo("it-IT");
                    break;
                case ApplicationLanguage.Portuguese:
                    Strings.AppResources.Culture = new CultureInfo("pt-PT");
                    break;
                // Also reached for any enum value the switch does not name, so a language without
                // its own case falls back to the device locale instead of throwing.
                default:
                    Strings.AppResources.Culture = DependencyResolver.GetLocalization().GetCurrentLocale();
                    break;
            }
        }

        /// <summary>
        /// If no ad initializer is registered, the null-conditional call skips ad setup. The app ID
        /// is chosen by runtime platform, and any non-iOS platform gets the Android one.
        /// </summary>
        private void InitializeAds()
        {
            DependencyResolver.GetIAdInitializer()?.InitializeAds(Device.RuntimePlatform == "iOS"
                ? "<ADMOB_IOS_APP_ID>"
                : "<ADMOB_ANDROID_APP_ID>");
        }

        /// <summary>
        /// The returned task is not awaited, so this returns as soon as sending has started. Its
        /// result and errors are not observed here.
        /// </summary>
        private void SendErrorLogsIfPresent()
        {
            // Called inside Task.Run from OnStart and OnResume. ConfigureAwait only wraps the
            // returned task in an awaitable. Nothing awaits it, so the call returns at once, and
            // any exception stays inside the discarded task.
            DependencyResolver.LocalGetExceptionsReportingManager().SendExceptionsIfPresent().ConfigureAwait(false);
        }

        /// <summary>
        /// On phones the platform named sizes are used as they are. Other idioms add a smaller
        /// named size on top. For example, with Small 14 and Micro 10, the tablet
        /// "LabelSmallFontSize" is 24.
        /// </summary>
        private void InitializeResourceDictionaryFontSizes()
        {
            // Phones use Micro for the smallest label size. Other idioms move one step up to
            // Small, so on tablets the very small size equals the phone's small size.
            if (!Resources.ContainsKey("LabelVerySmallFontSize"))
            {
                Resources.Add("LabelVerySmallFontSize",
                    Device.Idiom == TargetIdiom.Phone
                        ? Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                        : Device.GetNamedSize(NamedSize.Small, typeof(Label)));
            }

            // Each key is tested on its own, so a value already present under this name, for
            // example one defined in App.xaml, is kept, and the computed size is never added.
            if (!Resources.ContainsKey("LabelSmallFontSize"))
            {
                Resources.Add("LabelSmallFontSize",
                    Device.Idiom == TargetIdiom.Phone
                        ? Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        : Device.GetNamedSize(NamedSize.Small, typeof(Label)) +
                        Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
            }

            // Non-phone idioms add Micro to Medium. With Medium 17 and Micro 10, a phone gets 17
            // and a tablet 27.
            if (!Resources.ContainsKey("LabelMediumFontSize"))
            {
                Resources.Add("LabelMediumFontSize",
                    Device.Idiom == TargetIdiom.Phone
                        ? Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                        : Device.GetNamedSize(NamedSize.Medium, typeof(Label)) +
                        Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
            }

            // Large is padded with Small instead of Micro, so the gap between phone and tablet
            // grows at this size. With Large 20 and Small 14, the phone value is 20 and the tablet
            // value 34.
            if (!Resources.ContainsKey("LabelLargeFontSize"))
            {
                Resources.Add("LabelLargeFontSize",
                    Device.Idiom == TargetIdiom.Phone
                        ? Device.GetNamedSize(NamedSize.Large, typeof(Label))
                        : Device.GetNamedSize(NamedSize.Large, typeof(Label)) +
                        Device.GetNamedSize(NamedSize.Small, typeof(Label)));
            }

            // Phones scale Large by 1.15 on iOS and 1.3 elsewhere. Other idioms scale Large plus
            // Small. With Large 20 and Small 14: an Android phone gets 26, an iOS phone 23, and a
            // tablet 1.3 × 34 = 44.2.
            if (!Resources.ContainsKey("LabelMediumLargeFontSize"))
            {
                Resources.Add("LabelMediumLargeFontSize", Device.Idiom == TargetIdiom.Phone
                    ? (Device.RuntimePlatform == Device.iOS ? 1.15 : 1.3) *
                    Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    : 1.3 * (Device.GetNamedSize(NamedSize.Large, typeof(Label)) +
                             Device.GetNamedSize(NamedSize.Small, typeof(Label))));
            }

            if (!Resources.ContainsKey("LabelVeryLargeFontSize"))
            {
                // With Large 20 and Small 14, an Android phone gets 1.6 × 20 = 32, an iOS phone
                // 1.3 × 20 = 26, and any other idiom 1.6 × 34 = 54.4.
                Resources.Add("LabelVeryLargeFontSize", Device.Idiom == TargetIdiom.Phone
                    ? (Device.RuntimePlatform == Device.iOS ? 1.3 : 1.6) *
                    Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    : 1.6 * (Device.GetNamedSize(NamedSize.Large, typeof(Label)) +
                             Device.GetNamedSize(NamedSize.Small, typeof(Label))));
            }

            // On iOS phones this uses the same 1.3 factor as "LabelVeryLargeFontSize", so the two
            // sizes are equal there.
            if (!Resources.ContainsKey("LabelExtraLargeFontSize"))
            {
                // With Large 20 and Small 14, an Android phone gets 1.8 × 20 = 36, an iOS phone 26
                // and a tablet 1.8 × 34 = 61.2. All results are doubles, which is the type the
                // style setters cast font keys back to.
                Resources.Add("LabelExtraLargeFontSize", Device.Idiom == TargetIdiom.Phone
                    ? (Device.RuntimePlatform == Device.iOS ? 1.3 : 1.8) *
                    Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    : 1.8 * (Device.GetNamedSize(NamedSize.Large, typeof(Label)) +
                             Device.GetNamedSize(NamedSize.Small, typeof(Label))));
            }
        }

        /// <summary>
        /// Fixed sizes in device-independent units: the phone values apply to the Phone idiom, the
        /// larger values to every other idiom.
        /// </summary>
        private void InitializeResourceDictionaryControlSizes()
        {
            // Stored as doubles (45.0 and 65.0, not 45 and 65), so anything reading these sizes
            // gets the same type that width and height properties use.
            if (!Resources.ContainsKey("SquareTextButtonSize"))
            {
                Resources.Add("SquareTextButtonSize", Device.Idiom == TargetIdiom.Phone ? 45.0 : 65.0);
            }

            if (!Resources.ContainsKey("OpenTimeSignatureButtonWidth"))
            {
                // Only the width is given here, 140 units on phones and 250 on every other idiom.
                // The button's height is not set by this key.
                Resources.Add("OpenTimeSignatureButtonWidth", Device.Idiom == TargetIdiom.Phone ? 140.0 : 250.0);
            }
        }

        /// <summary>
        /// The theme is read only when a key is first added. Calling this again after a theme
        /// change leaves existing colours as they were, unless their keys are removed first.
        /// </summary>
        public void InitializeResourceDictionaryColors()
        {
            // Every colour key is added only if it is missing. In this method each light-theme
            // channel equals 255 minus the dark-theme one, for example Accent 158 becomes 97,
            // except FontGray, which is 128 in both themes.
            if (!Resources.ContainsKey("Accent"))
            {
                Resources.Add("Accent", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(158, 158, 158)
                    : Color.FromRgb(97, 97, 97));
            }

            // secondary text (positive)
            if (!Resources.ContainsKey("SecondaryText"))
            {
                // Secondary text is darker than Accent in the dark theme (117 against 158) and
                // lighter in the light theme (138 against 97), so it always sits closer to the
                // background than Accent does.
                Resources.Add("SecondaryText", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(117, 117, 117)
                    : Color.FromRgb(138, 138, 138));
            }

            // window background (negative)
            if (!Resources.ContainsKey("WindowBackground"))
            {
                // The window background is the darkest dark-theme colour in this method, 10, and
                // the lightest light-theme colour, 245, so every other colour is drawn against the
                // extreme of the range.
                Resources.Add("WindowBackground", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(10, 10, 10)
                    : Color.FromRgb(245, 245, 245));
            }

            if (!Resources.ContainsKey("ListRowBackground"))
            {
                // An alpha of 187 out of 255 makes list rows about 73 % opaque, so the window
                // background shows through.
                Resources.Add("ListRowBackground", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgba(112, 112, 112, 187)
                    : Color.FromRgba(143, 143, 143, 187));
            }

            // metronome background (negative)
            if (!Resources.ContainsKey("MetronomeBackground"))
            {
                // The metronome greys form a ladder. In the dark theme they run background 52,
                // darker first 34, button 22, darker second 16, and the light theme mirrors them
                // at 203, 221, 233 and 239, so each step moves further from middle grey.
                Resources.Add("MetronomeBackground", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(52, 52, 52)
                    : Color.FromRgb(203, 203, 203));
            }

            // focus beat background (negative)
            if (!Resources.ContainsKey("MetronomeDarkerFirst"))
            {
                // Two styles use this colour as their QuickButton default background:
                // LargeFontQuickButtonStyle and HideDialogArrowButtonStyle.
                Resources.Add("MetronomeDarkerFirst", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(34, 34, 34)
                    : Color.FromRgb(221, 221, 221));
            }

            // other beat background (negative)
            if (!Resources.ContainsKey("MetronomeDarkerSecond"))
            {
                // No style in InitializeResourceDictionaryStyles reads MetronomeDarkerSecond.
                Resources.Add("MetronomeDarkerSecond", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(16, 16, 16)
                    : Color.FromRgb(239, 239, 239));
            }

            // quick button background (negative)
            if (!Resources.ContainsKey("MetronomeButton"))
            {
                // Read by all four menu styles. The formatted-text menu style uses it as
                // BackgroundColor, and the small, normal and large quick-button menu styles use it
                // as DefaultBackgroundColor.
                Resources.Add("MetronomeButton", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(22, 22, 22)
                    : Color.FromRgb(233, 233, 233));
            }

            // highlighted / accented font (positive)
            if (!Resources.ContainsKey("FontAccentedWhite"))
            {
                // The names keep "White" in both themes, but in the light theme the values are
                // dark greys, 15 and 65, so the text contrasts with the 245 light window
                // background.
                Resources.Add("FontAccentedWhite", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(240, 240, 240)
                    : Color.FromRgb(15, 15, 15));
            }

            // regular font (positive)
            if (!Resources.ContainsKey("FontWhite"))
            {
                // FontWhite is the text colour of the three quick-button menu styles and of
                // LargeFontQuickButtonStyle.
                Resources.Add("FontWhite", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(190, 190, 190)
                    : Color.FromRgb(65, 65, 65));
            }

            // font gray (positive)
            if (!Resources.ContainsKey("FontGray"))
            {
                // Both themes use the same mid grey, 128.
                Resources.Add("FontGray", StaticValues.Settings.ApplicationTheme == ApplicationTheme.Dark
                    ? Color.FromRgb(128, 128, 128)
                    : Color.FromRgb(128, 128, 128));
            }
        }

        /// <summary>
        /// Styles copy the colour and font values at creation, since Color and double are value
        /// types. Later changes to those resource keys do not reach styles already in Resources.
        /// </summary>
        public void InitializeResourceDictionaryStyles()
        {
            // This corner radius is shared by every quick-button and menu style below: 16 on iOS
            // and 32 on every other platform.
            var quickButtonCornerRadius = Device.RuntimePlatform == "iOS" ? 16 : 32;

            // All styles here are keyed and none is implicit, so they apply only to controls that
            // reference their key. This one sets only shape and text casing and leaves colours and
            // font to the control or page.
            if (!Resources.ContainsKey("DefaultQuickButtonStyle"))
            {
                var defaultQuickButtonStyle = new Style(typeof(QuickButton));
                // Button.CornerRadius is an int property, which is why the shared radius is an
                // int, 16 or 32, and not a double.
                defaultQuickButtonStyle.Setters.Add(new Setter
                    {Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius});
                // TextTransform.None shows button text exactly as written, instead of the
                // platform's default casing.
                defaultQuickButtonStyle.Setters.Add(new Setter
                {
                    Property = Button.TextTransformProperty,
                    Value = TextTransform.None
                });

                Resources.Add("DefaultQuickButtonStyle", defaultQuickButtonStyle);
            }

            // This style targets FormattedTextButton, so it sets the plain BackgroundColor, while
            // the QuickButton styles below set QuickButton's DefaultBackgroundColor instead.
            if (!Resources.ContainsKey("SmallFormattedTextButtonMenuStyle"))
            {
                var formattedTextButtonMenuStyle = new Style(typeof(FormattedTextButton));
                formattedTextButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius
                });
                // Reads through Application.Current. The "MetronomeButton" key must already have
                // been added by InitializeResourceDictionaryColors.
                formattedTextButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = (Color) Application.Current.Resources["MetronomeButton"]
                });
                // Zero padding and a fixed height, 35 on phones and 55 elsewhere, keep the small
                // menu buttons at a uniform size whatever their text.
                formattedTextButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.PaddingProperty,
                    Value = new Thickness(0, 0, 0, 0)
                });
                formattedTextButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = VisualElement.HeightRequestProperty,
                    Value = Device.Idiom == TargetIdiom.Phone ? 35 : 55
                });

                Resources.Add("SmallFormattedTextButtonMenuStyle", formattedTextButtonMenuStyle);
            }
            
            // Small menu variant of the quick button: small label font, FontWhite text,
            // MetronomeButton default background, zero padding, and the same 35 or 55 height as
            // the formatted-text menu style.
            if (!Resources.ContainsKey("SmallQuickButtonMenuStyle"))
            {
                var quickButtonMenuStyle = new Style(typeof(QuickButton));
                quickButtonMenuStyle.Setters.Add(new Setter
                    {Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius});
                // The cast needs LabelSmallFontSize to hold a double.
                // InitializeResourceDictionaryFontSizes stores GetNamedSize results, which are
                // doubles, but a value of another type placed under this key elsewhere would make
                // this cast throw.
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.FontSizeProperty,
                    Value = (double) Application.Current.Resources["LabelSmallFontSize"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextColorProperty,
                    Value = (Color) Application.Current.Resources["FontWhite"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextTransformProperty,
                    Value = TextTransform.None
                });
                // QuickButton's own DefaultBackgroundColorProperty is set here, not
                // VisualElement.BackgroundColorProperty.
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = QuickButton.DefaultBackgroundColorProperty,
                    Value = (Color) Application.Current.Resources["MetronomeButton"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.PaddingProperty,
                    Value = new Thickness(0, 0, 0, 0)
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = VisualElement.HeightRequestProperty,
                    Value = Device.Idiom == TargetIdiom.Phone ? 35 : 55
                });

                Resources.Add("SmallQuickButtonMenuStyle", quickButtonMenuStyle);
            }

            // Normal menu variant. It matches the small one except for the medium font, 12 units
            // of side padding and no fixed height, so the button grows with its text.
            if (!Resources.ContainsKey("NormalQuickButtonMenuStyle"))
            {
                var quickButtonMenuStyle = new Style(typeof(QuickButton));
                quickButtonMenuStyle.Setters.Add(new Setter
                    {Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius});
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.FontSizeProperty,
                    Value = (double) Application.Current.Resources["LabelMediumFontSize"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextColorProperty,
                    Value = (Color) Application.Current.Resources["FontWhite"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextTransformProperty,
                    Value = TextTransform.None
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = QuickButton.DefaultBackgroundColorProperty,
                    Value = (Color) Application.Current.Resources["MetronomeButton"]
                });
                // The normal and large menu styles keep 12 units of horizontal padding and set no
                // height, unlike the small styles, which use zero padding and a fixed height.
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.PaddingProperty,
                    Value = new Thickness(12, 0, 12, 0)
                });

                Resources.Add("NormalQuickButtonMenuStyle", quickButtonMenuStyle);
            }

            // Large menu variant. It is identical to the normal one apart from using
            // LabelLargeFontSize.
            if (!Resources.ContainsKey("LargeQuickButtonMenuStyle"))
            {
                var quickButtonMenuStyle = new Style(typeof(QuickButton));
                quickButtonMenuStyle.Setters.Add(new Setter
                    {Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius});
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.FontSizeProperty,
                    Value = (double) Application.Current.Resources["LabelLargeFontSize"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextColorProperty,
                    Value = (Color) Application.Current.Resources["FontWhite"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextTransformProperty,
                    Value = TextTransform.None
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = QuickButton.DefaultBackgroundColorProperty,
                    Value = (Color) Application.Current.Resources["MetronomeButton"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.PaddingProperty,
                    Value = new Thickness(12, 0, 12, 0)
                });

                Resources.Add("LargeQuickButtonMenuStyle", quickButtonMenuStyle);
            }
            
            // Centres the button in both directions and uses the darker-first background, the
            // large font and FontWhite text. It sets no padding or height, so under the Center
            // options the button takes the size of its content.
            if (!Resources.ContainsKey("LargeFontQuickButtonStyle"))
            {
                var quickButtonMenuStyle = new Style(typeof(QuickButton));
                quickButtonMenuStyle.Setters.Add(new Setter()
                {
                    Property = View.HorizontalOptionsProperty,
                    Value =  LayoutOptions.Center
                });
                quickButtonMenuStyle.Setters.Add(new Setter()
                {
                    Property = View.VerticalOptionsProperty,
                    Value = LayoutOptions.Center
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                    {Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius});
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = QuickButton.DefaultBackgroundColorProperty,
                    Value = (Color) Application.Current.Resources["MetronomeDarkerFirst"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.FontSizeProperty,
                    Value = (double) Application.Current.Resources["LabelLargeFontSize"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextColorProperty,
                    Value = (Color) Application.Current.Resources["FontWhite"]
                });
                quickButtonMenuStyle.Setters.Add(new Setter
                {
                    Property = Button.TextTransformProperty,
                    Value = TextTransform.None
                });

                Resources.Add("LargeFontQuickButtonStyle", quickButtonMenuStyle);
            }

            // Arrow-button style: it stretches vertically with FillAndExpand and stays centred
            // horizontally. It sets no font or text colour, only layout, shape and background.
            if (!Resources.ContainsKey("HideDialogArrowButtonStyle"))
            {
                var dialogArrowButtonStyle = new Style(typeof(QuickButton));
                dialogArrowButtonStyle.Setters.Add(new Setter
                {
                    Property = View.HorizontalOptionsProperty,
                    Value = LayoutOptions.Center
                });
                dialogArrowButtonStyle.Setters.Add(new Setter
                {
                    Property = View.VerticalOptionsProperty,
                    Value = LayoutOptions.FillAndExpand
                });
                // Thickness takes left, top, right and bottom, so this gives 3 units on the left,
                // 16 above and below, and none on the right.
                dialogArrowButtonStyle.Setters.Add(new Setter
                {
                    Property = View.MarginProperty,
                    Value = new Thickness(3, 16, 0, 16)
                });
                dialogArrowButtonStyle.Setters.Add(new Setter
                    {Property = Button.CornerRadiusProperty, Value = quickButtonCornerRadius});
                dialogArrowButtonStyle.Setters.Add(new Setter
                {
                    Property = QuickButton.DefaultBackgroundColorProperty,
                    Value = (Color) Application.Current.Resources["MetronomeDarkerFirst"]
                });

                Resources.Add("HideDialogArrowButtonStyle", dialogArrowButtonStyle);
            }
        }

        /// <summary>
        /// Insets are read only the first time each key is added. Later calls do not refresh them.
        /// </summary>
        private void InitializeResourceDictionarySafeAreaInsets()
        {
            // The provider is resolved inside each branch, so when both inset keys already exist
            // no provider is requested at all.
            if (!Resources.ContainsKey("SafeAreaInsetsTop"))
            {
                var safeAreaInsetsProvider = DependencyResolver.GetSafeAreaInsetsProvider();

                // Only the top edge of the Thickness is set, so the resource can serve as padding
                // that moves content below the top inset without adding space on other sides.
                var safeAreaInsetsTop = new Thickness(0, safeAreaInsetsProvider.GetTopSafeAreaInsets(), 0, 0);
                Resources.Add("SafeAreaInsetsTop", safeAreaInsetsTop);
            }

            if (!Resources.ContainsKey("SafeAreaInsetsBottom"))
            {
                var safeAreaInsetsProvider = DependencyResolver.GetSafeAreaInsetsProvider();

                // The same for the bottom edge; left, top and right stay 0.
                var safeAreaInsetsBottom = new Thickness(0, 0, 0, safeAreaInsetsProvider.GetBottomSafeAreaInsets());
                Resources.Add("SafeAreaInsetsBottom", safeAreaInsetsBottom);
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread from OnStart and OnResume, possibly while the UI is
        /// being built. Every dialog and toast below is shown from that background context. Only
        /// the navigation is marshalled to the main thread explicitly.
        /// </summary>
        private async Task CheckOutsideAppPurchases()
        {
            // The flag is read once, at entry. Suppressing after a check has started does not stop
            // that check. It only prevents checks that begin later.
            if (_isCheckingPurchasesSuppressed) return;

            // Both services are resolved before the try block. An exception while resolving them
            // is not caught by the handler below, and the finally block does not run for it.
            var inAppBilling = DependencyResolver.GetInAppBilling();
            var licenseManager = DependencyResolver.LocalGetLicenseManager();

            try
            {
                // If the connection is not made, the whole body is skipped. No license update
                // happens, and only the disconnect in finally runs.
                var connected = await inAppBilling.ConnectAsync(true);

                if (connected)
                {
                    // Only in-app products are read here. Subscriptions are fetched after the
                    // loop, and only for the license update.
                    var purchases =
                        await inAppBilling.GetPurchasesAsync(ItemType.InAppPurchase);
                    
                    // Purchases are handled one after another, and every dialog inside is awaited.
                    // A later purchase is therefore not processed until the user has dismissed the
                    // dialog for an earlier one.
                    foreach (var purchase in purchases)
                    {
                        // Only purchases in the Purchased state can grant time or ownership in
                        // this loop.
                        if (purchase.State == PurchaseState.Purchased)
                        {
                            // The lifetime product is acknowledged, never consumed. Every other
                            // in-app product is treated as a consumable practice-loop purchase.
                            if (purchase.ProductId == "welrazo.time.forever")
                            {
                                // The check uses "== true", so a null acknowledgement state counts
                                // as not acknowledged and leads to a finalization attempt.
                                var isAppPurchaseFinalized = purchase.IsAcknowledged == true;
                                // Becomes true only when this run itself finalized the purchase.
                                // It decides whether the thank-you dialog is shown.
                                var isFinalizedJustNow = false;

                                if (!isAppPurchaseFinalized)
                                {
                                    var aknowledgementResultDictionary = await inAppBilling.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                                    
                                    // Finalization counts only if the result reports this
                                    // purchase's own transaction identifier as finalized.
                                    isAppPurchaseFinalized = aknowledgementResultDictionary.IsPurchaseFinalized(purchase.TransactionIdentifier);
                                    // A failed finalization leaves both flags false, so no time is
                                    // granted and the next start or resume tries to finalize
                                    // again.
                                    isFinalizedJustNow = isAppPurchaseFinalized;
                                }

                                if (isAppPurchaseFinalized)
                                {
                                    // Assigned, not added, so repeated checks on every start and
                                    // resume always leave the same value. Any remaining time,
                                    // including loop bonuses, is overwritten. 11111 h × 3600 =
                                    // 39,999,600 seconds, roughly 463 days, which fits in an int.
                                    StaticValues.Settings.RemainingOfflineTimeSeconds = 11111 /*hours*/ * 60 * 60;

                                    // The thank-you dialog appears only in the run that finalized
                                    // the purchase. Later runs see it already acknowledged and
                                    // stay silent.
                                    if (isFinalizedJustNow)
                                    {
                                        // The dialog is awaited, so the purchase loop pauses until
                                        // the user closes it.
                                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.ThankYou,
                                            String.Format(AppResources.PurchaseForeverConfirmation, 900));
                                    }
                                }
                            }
                            else if (purchase.ConsumptionState == ConsumptionState.NoYetConsumed)
                            {
                                // The purchase token is the link between the store purchase and
                                // the local loop-purchase record.
                                var purchaseToken = purchase.PurchaseToken;
                                var practiceLoopsPurchasesRepository =
                                    DependencyResolver.LocalGetPracticeLoopsPurchasesRepository();

                                // Product details are fetched before the local record is checked,
                                // because both outcomes use them: the warning shows the localized
                                // price, and the interaction event records price and currency.
                                var products = await inAppBilling.GetProductInfoAsync(ItemType.InAppPurchase, new []{purchase.ProductId});
                                
                                // The null-conditional call gives a null product when the lookup
                                // returns null or an empty list. Every later use of product is
                                // guarded by ?. or ??.
                                var product = products?.FirstOrDefault();
                                
                                // A record found by this token means the app has a matching loop
                                // purchase waiting. No record sends the code to the warning
                                // branch.
                                var existingLoopPurchase =
                                    await practiceLoopsPurchasesRepository.SelectPracticeLoopsPurchaseByPurchaseTokenAsync(
                                        purchaseToken);

                                // With no local record for this purchase token, the purchase is
                                // not consumed. The warning is shown again on every start and
                                // resume until a record with that token exists. The price is null,
                                // and formats as empty text, when the product lookup returns
                                // nothing.
                                if (existingLoopPurchase == null)
                                {
                                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Warning,
                                        string.Format(AppResources.LoopOutsidePurchaseMessage,
                                            product?.FirstOfferLocalizedPrice));
                                }
                                else
                                {
                                    // If consumption fails, nothing is persisted or granted. The
                                    // purchase stays unconsumed and is retried on the next start
                                    // or resume.
                                    var hasConsumed =
                                        await inAppBilling.ConsumePurchaseAsync(
                                            purchase.ProductId, purchase.PurchaseToken);

                                    // A false result from the consume skips every step below for
                                    // this purchase. Only a reported success marks the loop as
                                    // owned.
                                    if (hasConsumed)
                                    {
                                        // Ownership is persisted right after a successful consume,
                                        // before the event post, the bonus and the dialog. A
                                        // failure in those later steps leaves the loop owned.
                                        existingLoopPurchase.LoopOwnershipStatus = LoopOwnershipStatus.Owned;
                                        
                                        await practiceLoopsPurchasesRepository.InsertOrUpdatePracticeLoopsPurchaseAsync(
                                            existingLoopPurchase);

                                        // The loops API manager, the ads settings provider and the
                                        // toast displayer are resolved only on this path, after a
                                        // successful consume.
                                        var welrazoLoopsApiManager =
                                            DependencyResolver.LocalGetWelrazoLoopsApiManager();
                                        
                                        var adApiClientIdProvider = DependencyResolver.LocalGetRestAdsSettingsProvider();
                                        var toastDisplayer = DependencyResolver.GetToastDisplayer();

                                        // The event describes the product's first offer. Without
                                        // product data, the value is zero and the currency is the
                                        // text "-1", so the event is still built and sent.
                                        var loopInteractionEvent = new LoopInteractionEvent()
                                        {
                                            ApiClientId = adApiClientIdProvider.ApiClientId,
                                            InteractionType = LoopInteractionType.RealMoneySuccessfulPurchase,
                                            LoopId = existingLoopPurchase.LoopId,
                                            PriceTier = 0, // Unimplemented, because currently unused
                                            ProductId = purchase.ProductId,
                                            PurchaseValue = product?.FirstOfferPrice ?? decimal.Zero,
                                            PurchaseCurrency = product?.FirstOfferCurrencyCode ?? "-1"
                                        };
                                        
                                        #pragma warning disable CS4014
                                        // This is fire-and-forget. Its outcome does not affect
                                        // ownership or the bonus.
                                        Task.Run(() => welrazoLoopsApiManager.PostLoopInteractionEventAsync(loopInteractionEvent));
                                        #pragma warning restore CS4014

                                        // The bonus is added to the remaining time, unlike the
                                        // lifetime grant, which overwrites it. The toast shows
                                        // minutes, so 3600 seconds appear as 60.
                                        if (existingLoopPurchase.PendingAdFreeTimeBonusSeconds > 0)
                                        {
                                            StaticValues.Settings.RemainingOfflineTimeSeconds += existingLoopPurchase.PendingAdFreeTimeBonusSeconds;
                                            toastDisplayer.ShowToast(String.Format(AppResources.PurchaseLoopDialogBonusGranted, (existingLoopPurchase.PendingAdFreeTimeBonusSeconds / 60)));
                                        }

                                        // A true result means the user accepted, and only then is
                                        // the loops browser opened.
                                        var goToConfirmationResult =
                                            await DialogHelpers.ShowYesNoMessageDialog(AppResources.ThankYou,
                                                AppResources.PurchaseLoopConfirmedContent, null, null);

                                        if (goToConfirmationResult)
                                        {
                                            // This method runs off the UI thread, so tab
                                            // navigation is posted to the main thread. If MainPage
                                            // is not an IDetailsPartNavigator, nothing happens.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                (MainPage as IDetailsPartNavigator)?.ChangeTabTo(
                                                    typeof(PracticeLoopsBrowserPage),
                                                    new PracticeLoopsBrowserNavigationParameter(
                                                        existingLoopPurchase.LoopId,
                                                        PracticeLoopsBrowserNavigationOrigin.PendingPurchaseConfirmation));
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The license state is computed from in-app purchases and subscriptions
                    // together. This line is reached only if every purchase above was processed
                    // without an exception.
                    var subscriptions = await inAppBilling.GetPurchasesAsync(ItemType.Subscription);

                    // Concat is lazy, and the ToList in the next line materializes it. The license
                    // manager gets one list holding the in-app purchases first and the
                    // subscriptions after them.
                    var licenceInputPurchases = purchases.Concat(subscriptions);

                    // The license manager receives every in-app purchase, whatever its state,
                    // together with every subscription, not just the ones acted on in the loop.
                    licenseManager.UpdateCurrentLicenseStatusDetails(licenceInputPurchases.ToList());
                }
            }
            catch (Exception)
            {
                // ignored. database may be problematic or Play store, and there is and error about subscriptions on iOS sandbox (development)
            }
            finally
            {
                #pragma warning disable CS4014
                // This runs whether or not the connection succeeded. It is not awaited, so the
                // method returns without waiting for the disconnect.
                inAppBilling.DisconnectAsync();
                #pragma warning restore CS4014
            }
        }

        /// <summary>
        /// Suppression lasts until UnsuppressAppPurchasesChecking is called. While it holds,
        /// OnStart and OnResume still start the task, which returns at its first line.
        /// </summary>
        public void SuppressAppPurchasesChecking()
        {
            _isCheckingPurchasesSuppressed = true;
        }

        /// <summary>
        /// Clearing the flag does not start a check. The next one runs on the following start or
        /// resume.
        /// </summary>
        public void UnsuppressAppPurchasesChecking()
        {
            _isCheckingPurchasesSuppressed = false;
        }

        /// <summary>
        /// Replaces the launch-parameter task while the app is running. If MainPage is not an
        /// IDetailsPartNavigator, the task is still stored, but nothing is restarted.
        /// </summary>
        public void SetReadLaunchParametersTask(Task<AppLaunchParameter> readLaunchParametersTask)
        {
            // The new task is stored before the details part restarts, so the restarted pages read
            // the new task.
            _readLaunchParametersTask = readLaunchParametersTask;

            (MainPage as IDetailsPartNavigator)?.RestartDetails();
        }

        /// <summary>
        /// After this, ReadLaunchParametersTask returns null, so pages that read it later find no
        /// pending launch parameter.
        /// </summary>
        public void CleanReadLaunchParametersTask()
        {
            _readLaunchParametersTask = null;
        }

        /// <summary>
        /// Builds a diagnostic snapshot: details page and view-model type names, premium state,
        /// culture, first-launch date and session length. It reads MainPage on the calling thread,
        /// without switching to the UI thread.
        /// </summary>
        public ApplicationState BuildCurrentApplicationState()
        {
            var currentApplicationState = new ApplicationState();

            // Every field is filled inside one try block. If any step throws, the remaining fields
            // keep their defaults, and a partly filled state is returned instead of an exception.
            // If MainPage is not an IDetailsPartNavigator, the CurrentPage access throws, and only
            // default values come back.
            try
            {
                var detailsNavigator = MainPage as IDetailsPartNavigator;

                var detailsPage = detailsNavigator.CurrentPage;

                // GetType().ToString() gives the full type name, namespace included. A null page
                // leaves both the page name and the view-model name null.
                currentApplicationState.DetailsPage = detailsPage?.GetType().ToString();
                currentApplicationState.DetailsViewModel = detailsPage?.BindingContext?.GetType().ToString();
                // The offline-mode field is filled from the premium check, not from a separate
                // offline setting.
                currentApplicationState.IsOfflineModeEnabled = StaticHelpers.HasWelrazoPremium();
                // CultureInfo.CurrentCulture is the thread culture, which ConfigureLocale does not
                // change because it only sets AppResources.Culture. This value can therefore
                // differ from the app language the user chose.
                currentApplicationState.AppCulture = CultureInfo.CurrentCulture.Name;
                currentApplicationState.DeviceApplicationFirstLaunchDate =
                    StaticValues.Settings.DeviceApplicationFirstLaunchDate;
                // Before the first OnStart, the start date is DateTime.MinValue, so this yields
                // about 63 billion seconds.
                currentApplicationState.SessionLengthTotalSeconds = (DateTime.Now - _applicationLastStartedDate).TotalSeconds;
            }
            catch (Exception)
            {
                // ignored
            }

            return currentApplicationState;
        }

        /// <summary>
        /// CustomRenderersConfiguration receives copies of the three primary colours. Changing
        /// those resources later does not update the renderers.
        /// </summary>
        private void ConfigureColors()
        {
            // Each cast throws if its key is missing or holds something other than a Color.
            // Because this runs in the constructor, the App is not created in that case.
            CustomRenderersConfiguration.ColorsConfiguration = new ColorsConfiguration()
            {
                Primary = (Color) Resources["Primary"], PrimaryDark = (Color) Resources["PrimaryDark"],
                PrimaryLight = (Color) Resources["PrimaryLight"]
            };
        }

        /// <summary>
        /// Public, so other code can call it again. It does work only while
        /// IsDeviceCameraSetupScanned is false.
        /// </summary>
        public async Task ScanDeviceCamerasIfNotScannedAlready()
        {
            // The flag is set only after every camera returned recording parameters. Any failure
            // leaves it false, and the whole scan repeats on the next start.
            if (!StaticValues.Settings.IsDeviceCameraSetupScanned)
            {
                // Camera data is cleared first, so rows from an earlier scan that stopped partway
                // are not mixed with the new ones.
                StaticValues.Database.DeleteCameraRelatedData();
                
                // The localized names are set on the retriever before the cameras are listed, so
                // the stored camera names come from AppResources in the culture ConfigureLocale
                // set.
                var cameraManager = DependencyResolver.GetCameraRecordingParamsRetriever();
                
                cameraManager.LocalizedBackCameraName = AppResources.CameraNameBack;
                cameraManager.LocalizedFrontCameraName = AppResources.CameraNameFront;
                
                var cameras = await cameraManager.GetCurrentDeviceCameras().ConfigureAwait(false);

                // Cameras are stored before their recording parameters, because
                // InsertRecordingParams is given the camera each set belongs to.
                await StaticValues.Database.InsertDeviceCamerasAsync(cameras).ConfigureAwait(false);

                // Records whether the loop stopped on a camera without parameters. Only in that
                // case is the scanned flag left unset.
                var failed = false;
                
                // Cameras are queried one at a time, in the order the retriever returned them.
                foreach (var camera in cameras)
                {
                    // This await has no ConfigureAwait(false). When the call comes from OnStart's
                    // Task.Run there is no UI context to resume on, so the continuation runs on
                    // the thread pool either way.
                    var currentCameraRecordingParams = await cameraManager.GetSelectedCameraRecordingParams(camera);

                    // The first camera without parameters aborts the scan. Camera data is wiped
                    // again, and the remaining cameras are not queried.
                    if (currentCameraRecordingParams == null)
                    {
                        failed = true;
                        StaticValues.Database.DeleteCameraRelatedData();
                        break;
                    }
                    
                    // Parameters are stored camera by camera as the loop goes, which is why a
                    // later failure must wipe the earlier inserts as well.
                    StaticValues.Database.InsertRecordingParams(camera, currentCameraRecordingParams);
                }

                // An empty camera list never enters the loop, so a device without cameras is still
                // marked as scanned.
                if (!failed)
                {
                    StaticValues.Settings.IsDeviceCameraSetupScanned = true;
                }
            }
        }
        
        /// <summary>
        /// Defaults are applied only after a complete scan. They are re-applied when the defaulted
        /// flag is false or when the stored settings were cleared to null.
        /// </summary>
        public async Task DefaultRecordingSettingsIfNotDefaultedAlready()
        {
            // Nothing happens until a scan has completed, because the defaults are chosen from the
            // stored cameras and their stored parameters.
            if (StaticValues.Settings.IsDeviceCameraSetupScanned)
            {
                if (!StaticValues.Settings.IsDeviceCameraSetupDefaulted || StaticValues.Settings.RecordingSettings == null)
                {
                    // Cameras come from the database the scan wrote, not from a new device query.
                    var currentCameras = await StaticValues.Database.SelectDeviceCamerasAsync()
                        .ConfigureAwait(false);

                    // With no stored cameras, nothing is written and the flag stays false, so this
                    // is retried on every start.
                    if (currentCameras != null && currentCameras.Any())
                    {
                        // The front camera is preferred, and the back camera is the fallback.
                        var selectedCamera = currentCameras.FirstOrDefault(c => c.DevicePanelSymbol == "FRONT") ??
                                             currentCameras.FirstOrDefault(c => c.DevicePanelSymbol == "BACK");
                    
                       // The parameter set with the highest formal quality evaluation wins.
                       // OrderByDescending is stable, so ties keep the stored order. An empty set
                       // gives null CameraParams.
                       var selectedCameraParams =
                           (await StaticValues.Database.SelectRecordingParamsAsync(selectedCamera).ConfigureAwait(false))
                           .OrderByDescending(q => q.CalculateFormalQualityEvaluation()).FirstOrDefault();
                    
                       // The new settings hold the chosen camera's system id and its best
                       // parameter set. With no stored parameters, CameraParams is null, but the
                       // settings object is still saved and the flag is set.
                       var initialRecordingSettings = new RecordingSettingsModel()
                       {
                           CameraParams = selectedCameraParams,
                           SystemCameraId = selectedCamera.SystemId
                       };
                        
                       StaticValues.Settings.RecordingSettings = initialRecordingSettings;
                     
                       StaticValues.Settings.IsDeviceCameraSetupDefaulted = true;
                   }
                }
            }
        }

        /// <summary>
        /// Runs from the constructor, and once the created flag is set, later launches skip it. Two
        /// playlists are built in memory and inserted, then the flag is set and empty beat patterns
        /// are filled.
        /// </summary>
        private void CreateSamplePlaylistIfNotExists()
        {
            if (!StaticValues.Settings.IsSamplePlaylistCreated)
            {
                // Playlist and marker names are taken from AppResources as plain strings when the
                // playlist is built. The stored names stay in the language active at that moment
                // and do not follow a later language change.
                var samplePlaylistComplex = new PlaylistModel
                {
                    Name = AppResources.SampleDataComplexMetronomesPlaylist,
                    TrackCount = 2,
                    Metronomes = new System.Collections.Generic.List<MetronomeModel>()
                    {
                        new MetronomeModel()
                        {
                            // Each metronome lists its sequences with loop count, meter and tempo,
                            // and its markers by bar number. Sequences without a BeatPattern get
                            // one from DefaultFillEmptyBeatPatterns after insertion.
                            Name = "Metallica - Welcome Home (Sanitarium)",
                            PositionOnPlaylist = 1,
                            MetronomeSequences = new System.Collections.Generic.List<MetronomeSequenceModel>()
                            {
                                new MetronomeSequenceModel()
                                {
                                    // This first track alternates between 8/8 and 12/8 sequences
                                    // at tempo 98 and ends with an 88-loop 8/8 sequence at tempo
                                    // 110. None of its sequences sets a BeatPattern.
                                    SequencePosition = 1,
                                    LoopCount = 2,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 7,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 10,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 7,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 1,
                                    MeterNumerator = 12,
                                    MeterDenominator = 8,
                                    Tempo = 98
                                },
                                new MetronomeSequenceModel()
                                {
                                    SequencePosition = 1,
                                    LoopCount = 88,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    Tempo = 110
                                }
                            },
                            SequenceCount = 54,
                            MetronomeMarkers = new System.Collections.Generic.List<MetronomeMarkerModel>()
                            {
                                new MetronomeMarkerModel()
                                {
                                    // Markers are placed by bar number. This track has seven of
                                    // them, from the count-in at bar 1 up to the tempo-change
                                    // marker at bar 76.
                                    BarNumber = 1, Name = AppResources.SampleDataCountIn,
                                },
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 11, Name = AppResources.SampleDataMetalVerseOne,
                                },
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 37, Name = AppResources.SampleDataChorusOne,
                                },
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 46, Name = AppResources.SampleDataSolo,
                                },
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 54, Name = AppResources.SampleDataMetalVerseTwo,
                                },
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 66, Name = AppResources.SampleDataMetalChorusTwo,
                                },
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 76, Name = AppResources.SampleDataMetalTempoChange,
                                }
                            }
                        },
                        new MetronomeModel()
                        {
                            Name = "Peter Gabriel - Solsbury Hill",
                            PositionOnPlaylist = 2,
                            MetronomeSequences = new System.Collections.Generic.List<MetronomeSequenceModel>
                            {
                                new MetronomeSequenceModel()
                                {
                                    // The beat pattern has one character per beat. This one has 14
                                    // characters for the 14/8 meter.
                                    SequencePosition = 1,
                                    LoopCount = 90,
                                    MeterNumerator = 14,
                                    MeterDenominator = 8,
                                    Tempo = 110,
                                    BeatPattern = "31212121212222"
                                },
                            },
                            SequenceCount = 1,
                            MetronomeMarkers = new System.Collections.Generic.List<MetronomeMarkerModel>()
                            {
                                new MetronomeMarkerModel()
                                {
                                    // The second track has one 14/8 sequence of 90 loops at tempo
                                    // 110 and only a count-in marker.
                                    BarNumber = 1, Name = AppResources.SampleDataCountIn
                                },
                            }
                        }
                    }
                };
                
                // The second playlist holds two tracks, each with a single sequence and only a
                // count-in marker.
                var samplePlaylistSimple = new PlaylistModel
                {
                    Name = AppResources.SampleDataPlaylistWithSimpleMetronome,
                    TrackCount = 2,
                    Metronomes = new System.Collections.Generic.List<MetronomeModel>()
                    {
                        new MetronomeModel()
                        {
                            // This track sets its beat pattern explicitly, while the other track
                            // in this playlist leaves BeatPattern empty and relies on the default
                            // fill.
                            Name = "ZZ Top - La Grange",
                            PositionOnPlaylist = 1,
                            MetronomeSequences = new System.Collections.Generic.List<MetronomeSequenceModel>()
                            {
                                new MetronomeSequenceModel()
                                {
                                    // The beat pattern is 12 characters long, matching the
                                    // numerator of 12.
                                    LoopCount = 160,
                                    MeterNumerator = 12,
                                    MeterDenominator = 12,
                                    SequencePosition = 1,
                                    Tempo = 162,
                                    BeatPattern = "301201201201"
                                }
                            },
                            SequenceCount = 1,
                            MetronomeMarkers = new System.Collections.Generic.List<MetronomeMarkerModel>()
                            {
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 1, Name = AppResources.SampleDataCountIn
                                }
                            }
                        },
                        new MetronomeModel()
                        {
                            Name = "Queen - I Want To Break Free",
                            PositionOnPlaylist = 1,
                            MetronomeSequences = new System.Collections.Generic.List<MetronomeSequenceModel>()
                            {
                                new MetronomeSequenceModel()
                                {
                                    // No BeatPattern is set, so DefaultFillEmptyBeatPatterns later
                                    // derives one from this sequence's 8 and 8.
                                    LoopCount = 120,
                                    MeterNumerator = 8,
                                    MeterDenominator = 8,
                                    SequencePosition = 1,
                                    Tempo = 105
                                }
                            },
                            SequenceCount = 1,
                            MetronomeMarkers = new System.Collections.Generic.List<MetronomeMarkerModel>()
                            {
                                new MetronomeMarkerModel()
                                {
                                    BarNumber = 1, Name = AppResources.SampleDataCountIn
                                }
                            }
                        }
                    }
                };
                
                // The created flag is set only after both inserts. If an insert throws, the flag
                // stays false and both playlists are inserted again on the next launch.
                StaticValues.Database.InsertPlaylistWithMetronomes(samplePlaylistComplex);
                StaticValues.Database.InsertPlaylistWithMetronomes(samplePlaylistSimple);
                
                // The flag is set before the beat-pattern fill. If DefaultFillEmptyBeatPatterns
                // throws, the playlists are not inserted again on the next launch, and this method
                // does not retry the fill.
                StaticValues.Settings.IsSamplePlaylistCreated = true;

                // This runs once, together with the sample data. It fills the sample sequences
                // that have no BeatPattern, and also any other stored sequence without one.
                DefaultFillEmptyBeatPatterns();
            }
        }

        /// <summary>
        /// Reads every stored sequence, not only the samples, and writes back only those it
        /// changes. Sequences that already have a pattern cost nothing beyond the read.
        /// </summary>
        private void DefaultFillEmptyBeatPatterns()
        {
            var allSequences = StaticValues.Database.SelectAllMetronomeSequences();

            foreach (var sequence in allSequences)
            {
                // Only null or empty patterns are replaced. Existing patterns are kept.
                if (string.IsNullOrEmpty(sequence.BeatPattern))
                {
                    // The standard pattern is derived from the sequence's own meter numerator and
                    // denominator.
                    sequence.BeatPattern = StaticHelpers.CreateStandardBeatPattern(sequence.MeterNumerator, sequence.MeterDenominator);
                    // Each change is saved with its own update call, one for each sequence that
                    // had no pattern.
                    StaticValues.Database.UpdateMetronomeSequence(sequence);
                }    
            }
        }
    }
}
