using System;
using System.Threading;
using System.Threading.Tasks;
using ApiClient.DTO.AdsConfiguration;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.RestAds.Interfaces;
using Welrazo.RestAds.Models;
using Welrazo.RestAds.Views;
using Xamarin.Forms;

namespace Welrazo.RestAds.Management
{
    /// <summary>
    /// Shows the next ad from the ads service at once and then every bannerDisplayLengthSeconds,
    /// fetching a configuration only when the cached copy is missing or of another version. Each
    /// shown ad is reported as displayed; a tap reports a click and opens the ad's link, or runs
    /// the self-ad action for the app's own ad. When no ad comes, the banner shown stays.
    /// </summary>
    public class RestAdsRotator : IRestAdsRotator
    {
        private readonly Lazy<IRestAdsManager> _restAdsManager;
        private readonly Lazy<IRestAdDisplayer> _restAdDisplayer;
        private readonly Lazy<IGenericTasksLauncher> _genericTasksLauncher;

        /// <summary>
        /// Cancelled by StopRotatingAds; each rotation has its own, so a stopped rotation never
        /// shows another ad.
        /// </summary>
        private CancellationTokenSource _rotationCancellation;

        private IRestAdsManager RestAdsManager => _restAdsManager.Value;
        private IRestAdDisplayer RestAdDisplayer => _restAdDisplayer.Value;
        private IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;

        public RestAdsRotator()
        {
            _restAdsManager = new Lazy<IRestAdsManager>(DependencyResolver.LocalGetRestAdsManager);
            _restAdDisplayer = new Lazy<IRestAdDisplayer>(DependencyResolver.GetRestAdDisplayer);
            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(DependencyResolver.GetGenericTasksLauncher);
        }

        /// <summary>
        /// Restarts the rotation when it is already running. Call it on the main thread.
        /// </summary>
        public async Task StartRotatingAds(int bannerHeight, int bannerDisplayLengthSeconds, Action selfAdClickedAction)
        {
            StopRotatingAds();

            var rotationCancellation = new CancellationTokenSource();
            _rotationCancellation = rotationCancellation;

            Device.StartTimer(TimeSpan.FromSeconds(bannerDisplayLengthSeconds), () =>
            {
                if (rotationCancellation.IsCancellationRequested)
                {
                    return false;
                }

                _ = ShowNextAdOrLogFailure(bannerHeight, selfAdClickedAction, rotationCancellation.Token);

                return true;
            });

            await ShowNextAd(bannerHeight, selfAdClickedAction, rotationCancellation.Token);
        }

        public void StopRotatingAds()
        {
            _rotationCancellation?.Cancel();
            _rotationCancellation = null;

            RestAdDisplayer.HideRestBannerAd();
        }

        #region Private methods
        private async Task ShowNextAdOrLogFailure(int bannerHeight, Action selfAdClickedAction, CancellationToken rotationCancellationToken)
        {
            try
            {
                await ShowNextAd(bannerHeight, selfAdClickedAction, rotationCancellationToken);
            }
            catch (Exception ex)
            {
                await ex.LogException(ExceptionTags.RestAdTimer).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs on the main thread (the timer ticks there); the requests go to the thread pool.
        /// </summary>
        private async Task ShowNextAd(int bannerHeight, Action selfAdClickedAction, CancellationToken rotationCancellationToken)
        {
            AdConfiguration adConfiguration = await Task.Run(GetNextAdConfiguration);
            if (adConfiguration == null || rotationCancellationToken.IsCancellationRequested)
            {
                return;
            }

            RestAdView adView = await RestAdsManager.RenderAdView(adConfiguration);
            if (rotationCancellationToken.IsCancellationRequested)
            {
                return;
            }

            adView.Tapped += (sender, e) => OnAdTapped(adConfiguration, selfAdClickedAction);

            RestAdDisplayer.HideRestBannerAd();
            RestAdDisplayer.ShowRestBannerAd(adView, bannerHeight);

            await Task.Run(() => RestAdsManager.ReportAdDisplay(adConfiguration.Id));
        }

        /// <summary>
        /// Returns null when the service names no ad or its configuration cannot be had.
        /// </summary>
        private async Task<AdConfiguration> GetNextAdConfiguration()
        {
            AdDisplayRequestDTO adDisplayRequest = await RestAdsManager.RequestNextAd().ConfigureAwait(false);
            if (adDisplayRequest == null)
            {
                return null;
            }

            AdConfiguration adConfiguration = RestAdsManager.GetLocalAdConfiguration(adDisplayRequest.AdConfigurationId, adDisplayRequest.Version);
            if (adConfiguration != null)
            {
                return adConfiguration;
            }

            AdConfigurationDTO adConfigurationDto = await RestAdsManager.GetRestAdConfiguration(adDisplayRequest.AdConfigurationId).ConfigureAwait(false);
            if (adConfigurationDto == null)
            {
                return null;
            }

            await RestAdsManager.InsertOrUpdateLocalAdConfiguration(adConfigurationDto).ConfigureAwait(false);

            return RestAdsManager.GetLocalAdConfiguration(adConfigurationDto.Id, adConfigurationDto.Version);
        }

        private void OnAdTapped(AdConfiguration adConfiguration, Action selfAdClickedAction)
        {
            Task.Run(() => RestAdsManager.ReportAdClick(adConfiguration.Id));

            if (adConfiguration.ClickUrl == Constants.OpenOfflineModeSettingsPageUrl)
            {
                selfAdClickedAction?.Invoke();
            }
            else
            {
                GenericTasksLauncher.OpenWebUri(adConfiguration.ClickUrl);
            }
        }
        #endregion
    }
}
