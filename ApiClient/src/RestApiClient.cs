/*
 * Static factories that hand out manager instances behind their interfaces, so internal classes
 * such as AdsApiGetRequestsManager are reached only through those interfaces. Each call creates a
 * fresh instance with its own lazily built HTTP service. Nothing is cached, so reusing a returned
 * manager avoids building another service.
 */
using ApiClient.Abstractions;
using ApiClient.DTO.Authentication;
using ApiClient.DTO.WelrazoCloudBackups;
using ApiClient.InterfaceImplementations;
using Networking.HttpServices.Models;

namespace ApiClient
{
    public static class RestApiClient
    {
        /// <summary>
        /// Returns the manager for reading ad configurations.
        /// </summary>
        public static IAdsApiGetRequestsManager GetQueriesManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new AdsApiGetRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }

        /// <summary>
        /// Returns the manager for ad orders and for display and click reports.
        /// </summary>
        public static IAdsApiPostRequestsManager GetReportCommandsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new AdsApiPostRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }

        /// <summary>
        /// Builds the authenticator the same way as WelrazoLoopsApiClient.GetClientAuthenticator;
        /// both append '/auth' to the given base.
        /// </summary>
        public static IClientAuthenticator GetClientAuthenticator(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new ClientAuthenticator(baseUrl, isSslValidationEnabled);

            return result;
        }

        public static IExceptionsApiPostRequestsManager GetExceptionReportCommandsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new ExceptionsApiPostRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }

        public static IPromoCodesApiRequestsManager GetPromoCodesApiRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new PromoCodesApiRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }

        public static ITelemetryApiRequestsManager GetTelemetryApiRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new TelemetryApiRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }
    }
}
