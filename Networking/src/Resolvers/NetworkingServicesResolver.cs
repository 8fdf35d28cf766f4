using System;
using Networking.HttpServices;

namespace Networking.Resolvers
{
    public static class NetworkingServicesResolver
    {
        #region services

        /// <summary>
        /// Returns a new service for <paramref name="baseUrl"/> (no trailing slash). When the
        /// environment variable WELRAZO_SERVER_URL is set (e.g. "http://127.0.0.1:5080"), its
        /// scheme, host and port replace those of the base URL and the base URL's path is kept, so
        /// "https://api.example/auth" becomes "http://127.0.0.1:5080/auth".
        /// </summary>
        public static IHttpService GetHttpService(string baseUrl, bool isSslValidationEnabled, int timeoutInSeconds)
        {
            string serverUrl = Environment.GetEnvironmentVariable("WELRAZO_SERVER_URL");

            if (!string.IsNullOrEmpty(serverUrl))
            {
                baseUrl = new Uri(serverUrl).GetLeftPart(UriPartial.Authority) + new Uri(baseUrl).AbsolutePath.TrimEnd('/');
            }

            return new HttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds);
        }

        #endregion
    }
}
