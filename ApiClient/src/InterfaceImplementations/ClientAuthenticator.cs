/*
 * Exchanges credentials for an authorization token with a single POST. Unlike the other managers,
 * it appends '/auth' to the base URL and sends no token of its own.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.Authentication;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    class ClientAuthenticator : IClientAuthenticator
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public ClientAuthenticator(string baseUrl, bool isSslValidationEnabled)
        {
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService($"{baseUrl}/auth", isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region authorization

        public Task<HttpResponse<AuthorizationToken>> GetAuthorizationToken(Credentials credentials)
        {
            Task<HttpResponse<AuthorizationToken>> result =
                HttpService.HttpPost<Credentials, AuthorizationToken>("mobile", credentials);

            return result;
        }

        #endregion
    }
}
