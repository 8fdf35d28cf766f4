/*
 * Request body for redeeming a promo code, identifying the redeeming client.
 */
using System;

namespace ApiClient.DTO.PromoCodes
{
    public class RedeemPromoCodeDTO : DTOBase
    {
        public Guid ApiClientId { get; set; }
    }
}
