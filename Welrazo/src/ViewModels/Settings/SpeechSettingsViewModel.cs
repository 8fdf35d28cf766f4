/*
 * Extends GlobalSettingsViewModel for the speech settings screen with a license check.
 * InitializeAudioPrompterLicense asks the license manager for the current product features and
 * sets HasAudioPrompterLicense from the AudioPrompter flag. When the flag is absent, it shows a
 * dialog whose action pushes the OfflineModeSettings page and then logs an analytics event. The
 * navigation stack, license manager and analytics logger are all fixed at construction.
 */
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Strings;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    public class SpeechSettingsViewModel : GlobalSettingsViewModel
    {
        #region Private members

        private readonly INavigation _navigation;
        private readonly ILicenseManager _licenseManager;
        private readonly IAnalyticsEventLogger _analyticsEventLogger;

        #endregion

        #region Public members

        /// <summary>
        /// Backing field for HasAudioPrompterLicense; it is always written through the property
        /// setter so bindings are notified.
        /// </summary>
        private bool _hasAudioPrompterLicense;
        public bool HasAudioPrompterLicense
        {
            get
            {
                return _hasAudioPrompterLicense;
            }
            set
            {
                _hasAudioPrompterLicense = value;
                OnPropertyChanged(nameof(HasAudioPrompterLicense));
            }
        }

        #endregion

        #region Constructor

        public SpeechSettingsViewModel(INavigation navigation)
        {
            _navigation = navigation;
            _licenseManager = DependencyResolver.LocalGetLicenseManager();
            _analyticsEventLogger = DependencyResolver.GetAnalyticsEventLogger();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the audio prompter license.
        /// </summary>
        public async Task InitializeAudioPrompterLicense()
        {
            var features = _licenseManager.GetCurrentLicenseProductFeatures();
            // HasFlag is true only when the AudioPrompter bit is set in the features value.
            // Assigning through the property raises the change notification before any dialog
            // appears.
            HasAudioPrompterLicense = features.HasFlag(ProductFeatures.AudioPrompter);
            if (!HasAudioPrompterLicense)
            {
                // The method awaits the dialog call. Inside the action, the analytics event with
                // the missing-feature reason is logged only after the awaited push has completed.
                await DialogHelpers.ShowCustomActionDialog(AppResources.LicenseInfoDialogHeader,
                    AppResources.LicenseInfoMissingFeature,
                    AppResources.PagenameOfflineModeSettings,
                    async () =>
                    {
                        await NavigationHelper.NavigateOnce(_navigation, new OfflineModeSettings());

                        _analyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(GetWelrazoPremiumPromptReason.MissingAudioPrompter);
                    });
            }
        }

        #endregion
    }


}
