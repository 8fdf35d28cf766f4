/*
 * Reads the loop catalogue and its files, and posts loop telemetry. The metadata calls list tags,
 * page and filter loop headers, fetch one loop's details and resolve a share id to a loop id;
 * config returns the price tiers. The binary calls fetch a file's info and then read the file in
 * chunks by offset and count. Every call forwards the token and an optional cancellation token to
 * one lazily created HTTP service and returns its task without awaiting it. Only the tag and
 * header calls build optional query strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.WelrazoLoops.Config;
using ApiClient.DTO.WelrazoLoops.Files;
using ApiClient.DTO.WelrazoLoops.Metadata;
using ApiClient.DTO.WelrazoLoops.Telemetry;
using ApiClient.Models;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    class WelrazoLoopsApiRequestsManager : IWelrazoLoopsApiRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public WelrazoLoopsApiRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region metadata

        public Task<HttpResponse<List<TagDTO>>> GetTagsAsync(string lang, string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<List<TagDTO>>> result;

            // A null or empty lang drops the query entirely, giving 'metadata/tags'; 'PL' gives
            // 'metadata/tags?lang=PL'.
            if (string.IsNullOrEmpty(lang))
            {
                result = HttpService.HttpGet<List<TagDTO>>("metadata/tags", authorizationToken, cancellationToken);
            }
            else
            {
                result = HttpService.HttpGet<List<TagDTO>>($"metadata/tags?lang={lang}", authorizationToken, cancellationToken);
            }

            return result;
        }


        /// <summary>
        /// Builds a query from whichever parameters are set, and a null queryParameters throws
        /// NullReferenceException at its first read. With the default Lang 'EN', Skip 20, Take 10
        /// and two tags, the path becomes
        /// 'metadata/loops?lang=EN&amp;skip=20&amp;take=10&amp;tags=…&amp;tags=…'.
        /// </summary>
        public Task<HttpResponse<List<LoopHeaderDTO>>> GetLoopHeadersAsync(GetLoopHeadersQueryParameters queryParameters,
            string authorizationToken, CancellationToken cancellationToken = default)
        {
            var queryStringBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(queryParameters.Lang))
            {
                // Only this parameter opens with '?'; if Lang is null or empty the leading '&' is
                // replaced with '?' below, giving e.g. "metadata/loops?skip=20".
                queryStringBuilder.Append($"?lang={queryParameters.Lang}");
            }


            // Zero or negative Skip and Take are left out of the query rather than sent.
            if (queryParameters.Skip > 0)
            {
                queryStringBuilder.Append($"&skip={queryParameters.Skip}");
            }

            if (queryParameters.Take > 0)
            {
                queryStringBuilder.Append($"&take={queryParameters.Take}");
            }

            if (!string.IsNullOrEmpty(queryParameters.Name))
            {
                queryStringBuilder.Append($"&name={queryParameters.Name}");
            }

            // Each tag repeats the 'tags' key, so two tags give '&tags=<id1>&tags=<id2>'; a null
            // or empty array adds nothing.
            if (queryParameters.Tags != null && queryParameters.Tags.Length > 0)
            {
                foreach (var tag in queryParameters.Tags)
                {
                    queryStringBuilder.Append($"&tags={tag}");
                }
            }

            var queryString = queryStringBuilder.ToString();
            if (queryString.StartsWith("&"))
            {
                queryString = "?" + queryString.Substring(1);
            }

            // An empty query string leaves the bare 'metadata/loops' path, for example when Lang
            // is empty and no other filter is set.
            return HttpService.HttpGet<List<LoopHeaderDTO>>($"metadata/loops{(!string.IsNullOrEmpty(queryString) ? queryString : "")}", authorizationToken, cancellationToken);
        }


        public Task<HttpResponse<LoopDetailsDTO>> GetLoopDetailsAsync(Guid loopId, string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<LoopDetailsDTO>> result =
                HttpService.HttpGet<LoopDetailsDTO>($"metadata/loops/{loopId}", authorizationToken, cancellationToken);

            return result;
        }


        /// <summary>
        /// The extra 'id' segment keeps this path distinct from 'metadata/loops/{loopId}', which
        /// GetLoopDetailsAsync uses.
        /// </summary>
        public Task<HttpResponse<LoopIdInfoDTO>> GetLoopIdFromShareIdAsync(string shareId, string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<LoopIdInfoDTO>> result =
                HttpService.HttpGet<LoopIdInfoDTO>($"metadata/loops/id/{shareId}", authorizationToken, cancellationToken);

            return result;
        }

        #endregion


        #region config

        public Task<HttpResponse<List<PriceTierInfoDTO>>> GetPriceTiersInfoAsync(string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<List<PriceTierInfoDTO>>> result =
                HttpService.HttpGet<List<PriceTierInfoDTO>>("config/priceTiers", authorizationToken, cancellationToken);

            return result;
        }

        #endregion


        #region binary files

        /// <summary>
        /// Takes the same file Guid that GetBinaryDataChunkAsync later reads in chunks.
        /// </summary>
        public Task<HttpResponse<BinaryInfoDTO>> GetBinaryInfoAsync(Guid fileId, string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<BinaryInfoDTO>> result =
                HttpService.HttpGet<BinaryInfoDTO>($"binaries/{fileId}/info", authorizationToken, cancellationToken);

            return result;
        }

        /// <summary>
        /// readingOffset is a long, allowing offsets past int.MaxValue, while count stays an int.
        /// Offset 1048576 with count 65536 gives
        /// 'binaries/{fileId}/read?readingoffset=1048576&amp;count=65536'; the query key is
        /// lowercase 'readingoffset'.
        /// </summary>
        public Task<HttpResponse<BinaryChunkDTO>> GetBinaryDataChunkAsync(Guid fileId, long readingOffset, int count,
            string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<BinaryChunkDTO>> result =
                HttpService.HttpGet<BinaryChunkDTO>($"binaries/{fileId}/read?readingoffset={readingOffset}&count={count}", authorizationToken, cancellationToken);

            return result;
        }

        #endregion


        #region telemetry

        /// <summary>
        /// Posts to 'iaps/events' rather than to a loops path, and expects the reply as a string.
        /// </summary>
        public Task<HttpResponse<String>> PostLoopInteractionEventAsync(LoopInteractionEventDTO loopInteractionEventDTO,
            string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<String>> result = HttpService.HttpPost<LoopInteractionEventDTO, String>(
                "iaps/events", loopInteractionEventDTO, authorizationToken, cancellationToken);

            return result;
        }

        #endregion
    }
}
