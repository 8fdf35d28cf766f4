/*
 * Static entry point for the loop catalogue manager and an authenticator. Each call returns a new
 * instance, and the authenticator appends '/auth' to the base URL it is given.
 */
using ApiClient.Abstractions;
using ApiClient.DTO.Authentication;
using ApiClient.InterfaceImplementations;

namespace ApiClient
{
    public static class WelrazoLoopsApiClient
    {
        public static IClientAuthenticator GetClientAuthenticator(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new ClientAuthenticator(baseUrl, isSslValidationEnabled);

            return result;
        }

        public static IWelrazoLoopsApiRequestsManager GetWelrazoLoopsRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new WelrazoLoopsApiRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }
    }
}
