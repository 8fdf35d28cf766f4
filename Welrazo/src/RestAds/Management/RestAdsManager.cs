using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ApiClient;
using ApiClient.Abstractions;
using ApiClient.DTO.AdsConfiguration;
using ApiClient.DTO.AdsReporting;
using ApiClient.DTO.Authentication;
using Networking.HttpServices.Models;
using Shared.FilePicker.Interfaces;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.LocalServices;
using Welrazo.RestAds.Models;
using Welrazo.RestAds.Providers;
using Welrazo.RestAds.Repositories;
using Welrazo.RestAds.Views;
using Xamarin.Forms;

namespace Welrazo.RestAds.Management
{
    /// <summary>
    /// Talks to the ads service of the Welrazo REST API and keeps the ads it gets in the local
    /// database, icons as files. Every request sends the stored JWT; on a 401 the token is
    /// refreshed and the request retried once. A failed request gives null and is not logged, as
    /// the rotator asks again every few seconds, offline too.
    /// </summary>
    public class RestAdsManager : IRestAdsManager
    {
        /// <summary>
        /// Each dependency is created on first use, so constructing the manager builds no API
        /// client and resolves nothing. Lazy built from a factory alone creates its value once,
        /// even across threads.
        /// </summary>
        private readonly Lazy<IAdsApiGetRequestsManager> _adsApiGetRequestsManager;
        private readonly Lazy<IAdsApiPostRequestsManager> _adsApiPostRequestsManager;
        private readonly Lazy<IClientAuthenticator> _clientAuthenticator;
        private readonly Lazy<IRestAdsSettingsProvider> _restAdsSettingsProvider;
        private readonly Lazy<IRestApiCredentialsProvider> _restApiCredentialsProvider;
        private readonly Lazy<IRestAdsRepository> _restAdsRepository;
        private readonly Lazy<ILocalFileManager> _localFileManager;
        private readonly Lazy<ILocalization> _localization;

        #region Private Properties
        private IAdsApiGetRequestsManager AdsApiGetRequestsManager => _adsApiGetRequestsManager.Value;
        private IAdsApiPostRequestsManager AdsApiPostRequestsManager => _adsApiPostRequestsManager.Value;
        private IClientAuthenticator ClientAuthenticator => _clientAuthenticator.Value;
        private IRestAdsSettingsProvider RestAdsSettingsProvider => _restAdsSettingsProvider.Value;
        private IRestApiCredentialsProvider RestApiCredentialsProvider => _restApiCredentialsProvider.Value;
        private IRestAdsRepository RestAdsRepository => _restAdsRepository.Value;
        private ILocalFileManager LocalFileManager => _localFileManager.Value;
        private ILocalization Localization => _localization.Value;
        #endregion

        public RestAdsManager()
        {
            // The three API clients share the base URL and the SSL validation flag. Each is
            // created once per manager.
            _adsApiGetRequestsManager = new Lazy<IAdsApiGetRequestsManager>(() => RestApiClient.GetQueriesManager(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled));
            _adsApiPostRequestsManager = new Lazy<IAdsApiPostRequestsManager>(() => RestApiClient.GetReportCommandsManager(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled));
            _clientAuthenticator = new Lazy<IClientAuthenticator>(() => RestApiClient.GetClientAuthenticator(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled));
            _restAdsSettingsProvider = new Lazy<IRestAdsSettingsProvider>(DependencyResolver.LocalGetRestAdsSettingsProvider);
            _restApiCredentialsProvider = new Lazy<IRestApiCredentialsProvider>(DependencyResolver.LocalGetWelrazoRestApiCredentialsProvider);
            _restAdsRepository = new Lazy<IRestAdsRepository>(DependencyResolver.LocalGetRestAdsRepository);
            _localFileManager = new Lazy<ILocalFileManager>(DependencyResolver.GetLocalFileManager);
            _localization = new Lazy<ILocalization>(DependencyResolver.GetLocalization);
        }

        /// <summary>
        /// ResponseData is null when the request fails, including after a token refresh and the
        /// retry.
        /// </summary>
        public async Task<AdDisplayRequestDTO> RequestNextAd()
        {
            var adDisplayRequestOrder = new AdDisplayRequestOrderDTO
            {
                ApiClientId = RestAdsSettingsProvider.ApiClientId,
                CountryCode = Localization.GetCountryCode()
            };

            HttpResponse<AdDisplayRequestDTO> response = await SendWithTokenRefreshAsync(token =>
                AdsApiPostRequestsManager.OrderAdDisplayRequest(token, adDisplayRequestOrder)).ConfigureAwait(false);

            return response.ResponseData;
        }

        public async Task<AdConfigurationDTO> GetRestAdConfiguration(Guid adConfigurationId)
        {
            HttpResponse<AdConfigurationDTO> response = await SendWithTokenRefreshAsync(token =>
                AdsApiGetRequestsManager.GetAdConfiguration(token, adConfigurationId)).ConfigureAwait(false);

            return response.ResponseData;
        }

        public AdConfiguration GetLocalAdConfiguration(Guid adConfigurationId, int version)
        {
            AdConfiguration adConfiguration = RestAdsRepository.SelectAdConfiguration(adConfigurationId);

            // Null both when nothing is stored and when the stored version differs from the one
            // asked for, whether higher or lower.
            return adConfiguration?.Version == version ? adConfiguration : null;
        }

        /// <summary>
        /// The icon is written to RestAdIcons/{id}.{extension}, replacing an older one.
        /// </summary>
        public async Task InsertOrUpdateLocalAdConfiguration(AdConfigurationDTO adConfiguration)
        {
            string iconFilename = null;
            // Without icon bytes IconFilename stays null, so RenderAdView shows no image. An icon
            // file written earlier for the same id is not deleted.
            if (adConfiguration.IconBinary != null && adConfiguration.IconBinary.Length > 0)
            {
                // Example: extension ".png" or "png" both give "{Id}.png", because the leading dot
                // is trimmed so it is not doubled. A null extension gives "{Id}." with a trailing
                // dot.
                iconFilename = string.Format("{0}.{1}", adConfiguration.Id, adConfiguration.IconFileExtension?.TrimStart('.'));

                // The directory must exist before the file is written into it.
                await LocalFileManager.CreateDirectoryIfNotExistsAsync(Constants.RestAdIconsDirectoryName).ConfigureAwait(false);
                await LocalFileManager.WriteBinaryFileAsync(Constants.RestAdIconsDirectoryName, iconFilename, adConfiguration.IconBinary).ConfigureAwait(false);
            }

            RestAdsRepository.InsertOrUpdateAdConfiguration(new AdConfiguration
            {
                Id = adConfiguration.Id,
                AdVendorId = adConfiguration.AdVendorId,
                AdCategoryId = adConfiguration.AdCategoryId,
                Version = adConfiguration.Version,
                TitlesPercentsSeparated = string.Join(Constants.PercentsSeparator, adConfiguration.Title1, adConfiguration.Title2),
                TextsPercentsSeparated = string.Join(Constants.PercentsSeparator, adConfiguration.Text1, adConfiguration.Text2, adConfiguration.Text3, adConfiguration.Text4),
                DisplayWeight = adConfiguration.DisplayWeight,
                BackgroundColorHex = adConfiguration.BackgroundColor,
                TitleFontColorHex = adConfiguration.TitleFontColor,
                TextFontColorHex = adConfiguration.TextFontColor,
                ClickUrl = adConfiguration.ClickUrl,
                IconFilename = iconFilename,
                IconWidth = adConfiguration.IconWidth,
                IconHeight = adConfiguration.IconHeight
            });
        }

        /// <summary>
        /// Continues on the caller's context, so a caller on the main thread gets the view built
        /// there.
        /// </summary>
        public async Task<RestAdView> RenderAdView(AdConfiguration adConfiguration)
        {
            ImageSource icon = null;
            if (!string.IsNullOrEmpty(adConfiguration.IconFilename))
            {
                // Each read of the image source calls the factory, which wraps the captured bytes
                // in a new MemoryStream, so the icon can be loaded more than once.
                byte[] iconBytes = await LocalFileManager.LoadBinaryFileAsync(Constants.RestAdIconsDirectoryName, adConfiguration.IconFilename);
                icon = ImageSource.FromStream(() => new MemoryStream(iconBytes));
            }

            return new RestAdView(adConfiguration, icon);
        }

        public Task ReportAdDisplay(Guid adConfigurationId)
        {
            var adDisplay = new AdDisplayDTO
            {
                AdConfigurationId = adConfigurationId,
                DisplayDate = DateTime.UtcNow,
                DisplayCountryCode = Localization.GetCountryCode()
            };

            // The send task is returned without awaiting, and the response is discarded.
            return SendWithTokenRefreshAsync(token => AdsApiPostRequestsManager.ReportAdDisplay(token, adDisplay));
        }

        public Task ReportAdClick(Guid adConfigurationId)
        {
            var adClick = new AdClickDTO
            {
                AdConfigurationId = adConfigurationId,
                ClickDate = DateTime.UtcNow,
                ClickCountryCode = Localization.GetCountryCode()
            };

            return SendWithTokenRefreshAsync(token => AdsApiPostRequestsManager.ReportAdClick(token, adClick));
        }

        #region Private methods
        /// <summary>
        /// Exactly one retry is made, and a second 401 is returned as it is. The token is read from
        /// settings at each attempt, so the retry uses whatever RefreshToken stored.
        /// </summary>
        private async Task<HttpResponse<T>> SendWithTokenRefreshAsync<T>(Func<string, Task<HttpResponse<T>>> request)
        {
            HttpResponse<T> response = await request(RestAdsSettingsProvider.JwtToken).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                await RefreshToken().ConfigureAwait(false);
                response = await request(RestAdsSettingsProvider.JwtToken).ConfigureAwait(false);
            }

            return response;
        }

        private async Task RefreshToken()
        {
            HttpResponse<AuthorizationToken> authorizationToken = await ClientAuthenticator.GetAuthorizationToken(RestApiCredentialsProvider.GetApiCredentials()).ConfigureAwait(false);

            // When authentication gives no token, the stored one is kept, and the retry sends it
            // again.
            if (authorizationToken.ResponseData != null)
            {
                RestAdsSettingsProvider.JwtToken = authorizationToken.ResponseData.Token;
            }
        }
        #endregion
    }
}
