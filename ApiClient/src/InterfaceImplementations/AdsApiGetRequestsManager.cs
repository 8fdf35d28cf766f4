/*
 * Fetches one ad configuration by id over HTTP. The HTTP service is built on the first request
 * rather than in the constructor. The returned task is passed straight through, so error and
 * status handling are whatever IHttpService yields.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.AdsConfiguration;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    class AdsApiGetRequestsManager : IAdsApiGetRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public AdsApiGetRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            // With isThreadSafe true, the factory runs once even if requests race; an exception
            // from the factory is cached and rethrown on every later access.
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region adsConfigurations

        public Task<HttpResponse<AdConfigurationDTO>> GetAdConfiguration(string authorizationToken, Guid adConfigurationId)
        {
            Task<HttpResponse<AdConfigurationDTO>> result =
                HttpService.HttpGet<AdConfigurationDTO>($"adConfigurations/{adConfigurationId}", authorizationToken);

            return result;
        }

        #endregion
    }
}
