/*
 * Reads what a promo code is worth and redeems it; both calls identify the code by Guid, and
 * redeeming also sends a RedeemPromoCodeDTO body.
 */
using ApiClient.DTO.PromoCodes;
using Networking.HttpServices.Models;
using System;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface IPromoCodesApiRequestsManager
	{
		Task<HttpResponse<PromoCodeValueInfoDTO>> GetPromoCodeValueInfo(string authorizationToken, Guid promoCodeId);

		Task<HttpResponse<string>> PostRedeemPromoCode(string authorizationToken, Guid promoCodeId, RedeemPromoCodeDTO redeemPromoCodeDTO);
	}
}
