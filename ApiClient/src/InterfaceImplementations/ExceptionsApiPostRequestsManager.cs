/*
 * Posts runtime exception reports to the 'runtimeExceptions' endpoint. The HTTP service is created
 * lazily and only once. The method returns the service's task without awaiting it, so callers
 * decide whether to wait for delivery.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.Exceptions;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    class ExceptionsApiPostRequestsManager : IExceptionsApiPostRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public ExceptionsApiPostRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region exceptions

        /// <summary>
        /// The whole entry, including any nested inner exceptions, goes as the request body; a
        /// string response is expected.
        /// </summary>
        public Task<HttpResponse<String>> ReportRuntimeException(string authorizationToken, RuntimeExceptionEntryDTO exceptionEntry)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<RuntimeExceptionEntryDTO, String>("runtimeExceptions", exceptionEntry, authorizationToken);

            return result;
        }

        #endregion
    }
}
