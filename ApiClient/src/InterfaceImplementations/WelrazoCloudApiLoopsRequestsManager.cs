/*
 * Tracks which loops the account owns and checks price-tier eligibility through the
 * 'cpEligibility' path. Every call takes an optional cancellation token that is passed through to
 * one lazily created HTTP service. Ownership reads and writes share the 'welrazoLoops/ownership'
 * path, with or without a loop id appended.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.WelrazoCloudLoops;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    public class WelrazoCloudApiLoopsRequestsManager : IWelrazoCloudApiLoopsRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public WelrazoCloudApiLoopsRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region welrazo loops

        #region ownership

        /// <summary>
        /// Returns every owned id in one response, whereas GetLoopOwnership checks a single loop.
        /// The default cancellation token never cancels.
        /// </summary>
        public Task<HttpResponse<List<Guid>>> GetOwnedLoopIds(string authorizationToken, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<List<Guid>>> result =
                HttpService.HttpGet<List<Guid>>("welrazoLoops/ownership", authorizationToken, cancellationToken);

            return result;
        }

        public Task<HttpResponse<LoopOwnershipDTO>> GetLoopOwnership(string authorizationToken, Guid loopId, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<LoopOwnershipDTO>> result =
                HttpService.HttpGet<LoopOwnershipDTO>($"welrazoLoops/ownership/{loopId}", authorizationToken, cancellationToken);

            return result;
        }

        /// <summary>
        /// Posts the whole list as the body to the same path that GetOwnedLoopIds reads; an empty
        /// list is still sent.
        /// </summary>
        public Task<HttpResponse<String>> PostOwnedLoopIds(string authorizationToken, List<Guid> ownedLoopIds, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<List<Guid>, String>("welrazoLoops/ownership", ownedLoopIds, authorizationToken, cancellationToken);

            return result;
        }

        /// <summary>
        /// Calls the HttpPost overload that takes no body argument: the loop id is in the path, and
        /// only the token and cancellation go along.
        /// </summary>
        public Task<HttpResponse<String>> PostLoopOwnershipGranted(string authorizationToken, Guid loopId, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<String>($"welrazoLoops/ownership/{loopId}", authorizationToken, cancellationToken);

            return result;
        }

        #endregion


        #region cp

        /// <summary>
        /// A byte tier interpolates as its decimal value, so tier 3 gives
        /// 'welrazoLoops/cpEligibility/3'; tiers can run from 0 to 255.
        /// </summary>
        public Task<HttpResponse<PriceTierEligibilityDTO>> GetWelrazoPointsPriceTierEligibility(string authorizationToken, byte priceTier, CancellationToken cancellationToken = default)
        {
            Task<HttpResponse<PriceTierEligibilityDTO>> result =
                HttpService.HttpGet<PriceTierEligibilityDTO>($"welrazoLoops/cpEligibility/{priceTier}", authorizationToken, cancellationToken);

            return result;
        }
        #endregion
        #endregion
    }
}
