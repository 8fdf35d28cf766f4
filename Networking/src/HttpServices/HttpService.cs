/*
 * Sends JSON HTTP requests through one HttpClient built at construction, against a base URL fixed
 * at that time. Each public request method only prepares optional JSON content and hands over to
 * SendAsync, which builds the request, adds a bearer token when one is given and turns the reply
 * into an HttpResponse. Failures are returned in that object rather than thrown, so callers check
 * its status and exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Networking.HttpServices.Models;
using Newtonsoft.Json;

namespace Networking.HttpServices
{
    class HttpService : IHttpService
    {
        #region fields

        readonly HttpClient _httpClient;

        readonly string _baseUrl;

        #endregion


        #region construction

        public HttpService(string baseUrl, bool isSslValidationEnabled, int timeoutInSeconds)
        {
            var handler = new HttpClientHandler();

            if (!isSslValidationEnabled)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
            }

            // One client and handler serve every request of this instance. The timeout covers each
            // whole request, and a timeout shows up as a cancellation exception in
            // CallingException.
            _httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeoutInSeconds) };
            _baseUrl = baseUrl;
        }

        #endregion


        #region requests

        public Task<HttpResponse<T>> HttpGet<T>(string path, string token, CancellationToken cancellationToken = default)
        {
            return SendAsync<T>(HttpMethod.Get, path, null, token, cancellationToken);
        }

        public Task<HttpResponse<TResponse>> HttpPost<TRequest, TResponse>(string path, TRequest body, string token = null, CancellationToken cancellationToken = default)
        {
            // Serialized with Newtonsoft.Json defaults; a null body is sent as the JSON text null.
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            return SendAsync<TResponse>(HttpMethod.Post, path, content, token, cancellationToken);
        }

        public Task<HttpResponse<TResponse>> HttpPost<TResponse>(string path, string token, CancellationToken cancellationToken)
        {
            return SendAsync<TResponse>(HttpMethod.Post, path, null, token, cancellationToken);
        }

        public Task<HttpResponse<string>> HttpDelete(string path, string token)
        {
            // Delete takes no cancellation token, so only the client timeout ends it early.
            return SendAsync<string>(HttpMethod.Delete, path, null, token, CancellationToken.None);
        }

        async Task<HttpResponse<T>> SendAsync<T>(HttpMethod method, string path, HttpContent content, string token, CancellationToken cancellationToken)
        {
            var result = new HttpResponse<T>();

            try
            {
                using (var request = new HttpRequestMessage(method, $"{_baseUrl}/{path}") { Content = content })
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }

                    using (HttpResponseMessage response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        // Recorded before the body is read, so on a non-success status
                        // ResponseData keeps its default while StatusCode tells what came back.
                        result.StatusCode = response.StatusCode;

                        if (response.IsSuccessStatusCode)
                        {
                            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // Casting through object returns the raw body when T is string; any
                            // other T is deserialized from JSON, and a deserialization error lands
                            // in CallingException with a success StatusCode already set.
                            result.ResponseData = typeof(T) == typeof(string) ? (T)(object)body : JsonConvert.DeserializeObject<T>(body);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // When the send itself fails, StatusCode stays at its default of 0 and
                // ResponseData at default(T).
                result.CallingException = exception;
            }

            return result;
        }

        #endregion
    }
}
