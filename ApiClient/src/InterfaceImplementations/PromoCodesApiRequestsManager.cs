/*
 * Looks up and redeems promo codes. The base URL gets '/promoCodes' appended. Each call puts the
 * code's Guid in the relative path, so the value lookup and the redemption address the same code
 * resource.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.PromoCodes;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    class PromoCodesApiRequestsManager : IPromoCodesApiRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public PromoCodesApiRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService($"{baseUrl}/promoCodes", isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region promo code

        public Task<HttpResponse<PromoCodeValueInfoDTO>> GetPromoCodeValueInfo(string authorizationToken, Guid promoCodeId)
        {
            Task<HttpResponse<PromoCodeValueInfoDTO>> result =
                HttpService.HttpGet<PromoCodeValueInfoDTO>($"{promoCodeId}/valueInfo", authorizationToken);

            return result;
        }

        /// <summary>
        /// The code id travels in the path, while the body carries only the redeeming client's id.
        /// </summary>
        public Task<HttpResponse<String>> PostRedeemPromoCode(string authorizationToken, Guid promoCodeId, RedeemPromoCodeDTO redeemPromoCodeDTO)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<RedeemPromoCodeDTO, String>($"{promoCodeId}/redeem", redeemPromoCodeDTO, authorizationToken);

            return result;
        }

        #endregion
    }
}
