/*
 * Posts in-app purchase events over HTTP through one service that is built on first use and reused
 * for later requests; the returned task carries the response with its body read as a string.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.Telemetry;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    /// <summary>
    /// Purchase events go to "{baseUrl}/stats/iaps"; loop events use a different path on the loops
    /// service.
    /// </summary>
    public class TelemetryApiRequestsManager : ITelemetryApiRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public TelemetryApiRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            // With isThreadSafe true, concurrent first requests run the factory once and share its
            // service; an exception from the resolver surfaces at the first request and is
            // rethrown on later ones.
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService($"{baseUrl}/stats", isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region inAppPurchases

        public Task<HttpResponse<String>> PostInAppPurchaseEvent(string authorizationToken, InAppPurchaseEventDTO inAppPurchaseEventDTO)
        {
            // The relative path "iaps" is resolved against the "/stats" base set in the
            // constructor.
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<InAppPurchaseEventDTO, String>("iaps", inAppPurchaseEventDTO, authorizationToken);

            return result;
        }

        #endregion
    }
}
