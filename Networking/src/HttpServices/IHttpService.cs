using System.Threading;
using System.Threading.Tasks;
using Networking.HttpServices.Models;

namespace Networking.HttpServices
{
    /// <summary>
    /// JSON requests relative to one base URL. Paths have no leading slash; a null token sends no
    /// Authorization header; string as the response type gives the raw body.
    /// </summary>
    public interface IHttpService
    {
        Task<HttpResponse<T>> HttpGet<T>(string path, string token, CancellationToken cancellationToken = default);

        Task<HttpResponse<TResponse>> HttpPost<TRequest, TResponse>(string path, TRequest body, string token = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Posts with no body.
        /// </summary>
        Task<HttpResponse<TResponse>> HttpPost<TResponse>(string path, string token, CancellationToken cancellationToken);

        Task<HttpResponse<string>> HttpDelete(string path, string token);
    }
}
