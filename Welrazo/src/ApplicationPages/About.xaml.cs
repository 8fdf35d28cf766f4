/*
 * Builds an About page that shows the app version and authors and offers buttons to rate, share,
 * report an issue, or open the privacy policy and terms of use. The constructor resolves three
 * services, fills Version and Authors, then makes the page its own binding context so the XAML
 * bindings read those strings. Each button handler passes its work to the tasks launcher, and only
 * sharing also logs an analytics event.
 */
using Welrazo.Analytics.Engine;
using Welrazo.Helpers;
using Welrazo.Strings;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Shared.PlatformComponents.VersionRetriever.Interfaces;
using Shared.PlatformComponents.VersionRetriever.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class About : ContentPage
    {
        private readonly IApplicationVersionRetriever _versionRetriever;
        private readonly IGenericTasksLauncher _tasksLauncher;
        private readonly IAnalyticsEventLogger _analyticsEventLogger;

        public string Version { get; set; }
        public string Authors { get; set; }

        public About()
        {
            InitializeComponent();

            _versionRetriever = DependencyResolver.GetVersionRetriever();
            _tasksLauncher = DependencyResolver.GetGenericTasksLauncher();
            _analyticsEventLogger = DependencyResolver.GetAnalyticsEventLogger();

            // Must follow the service lookups, since it uses the version retriever, and must run
            // before BindingContext is set, because these properties raise no change
            // notifications.
            InitializeValues();

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so the current ads setting is applied each time the page
            // is shown.
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        private void InitializeValues()
        {
            VersionInformation versionInfo = _versionRetriever.GetApplicationVersionInformation();

            // For example, a VersionName of 2.1 yields the localized Version label, a space, then
            // 2.1.
            this.Version = $"{AppResources.Version} {versionInfo.VersionName}";
            this.Authors = $"{AppResources.Authors} Alex Carter";
        }

        private void RateAppButton_Clicked(object sender, System.EventArgs e)
        {
            _tasksLauncher.OpenRateAppTask();
        }

        private void ShareButton_Clicked(object sender, System.EventArgs e)
        {
            _tasksLauncher.OpenShareTextTask(AppResources.ShareText);

            // Logged once the share task is opened; nothing here checks whether the user actually
            // shared.
            _analyticsEventLogger.LogUserSharedContent("app_download_link", "ShareButton");
        }

        private void ReportIssueButton_Clicked(object sender, System.EventArgs e)
        {
            _tasksLauncher.OpenSendEmailTask("support@metronome-app.example", AppResources.EmailBugReportSubject, AppResources.EmailBugReportContent);
        }

        private void PrivacyPolicyButton_Clicked(object sender, System.EventArgs e)
        {
            _tasksLauncher.OpenWebUri(StaticHelpers.GetPrivacyPolicyUrl());
        }

        private void TermsOfUseButton_Clicked(object sender, System.EventArgs e)
        {
            _tasksLauncher.OpenWebUri(StaticHelpers.GetTermsOfUseUrl());
        }
    }
}
