/*
 * Sends ad-related POST requests: ordering an ad display, and reporting displays and clicks. Each
 * method posts its DTO to a fixed relative path with the caller's authorization token and returns
 * the service's task without awaiting it. The reports expect a string body back, while the order
 * returns an AdDisplayRequestDTO.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.AdsConfiguration;
using ApiClient.DTO.AdsReporting;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    class AdsApiPostRequestsManager : IAdsApiPostRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public AdsApiPostRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            // Creation is deferred to the first call and, being thread-safe, happens only once;
            // the timeout comes from the shared configuration constant.
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region adsConfigurations

        /// <summary>
        /// Shares the 'adConfigurations' prefix with the GET manager, with the fixed segment
        /// 'order' in place of an id.
        /// </summary>
        public Task<HttpResponse<AdDisplayRequestDTO>> OrderAdDisplayRequest(string authorizationToken, AdDisplayRequestOrderDTO adDisplayRequestOrder)
        {
            Task<HttpResponse<AdDisplayRequestDTO>> result =
                HttpService.HttpPost<AdDisplayRequestOrderDTO, AdDisplayRequestDTO>("adConfigurations/order", adDisplayRequestOrder, authorizationToken);

            return result;
        }

        #endregion


        #region reporting

        public Task<HttpResponse<String>> ReportAdDisplay(string authorizationToken, AdDisplayDTO displayReport)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<AdDisplayDTO, String>("adReports/displays", displayReport, authorizationToken);

            return result;
        }

        public Task<HttpResponse<String>> ReportAdClick(string authorizationToken, AdClickDTO adClickReport)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<AdClickDTO, String>("adReports/clicks", adClickReport, authorizationToken);

            return result;
        }

        #endregion
    }
}
