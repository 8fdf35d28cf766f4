/*
 * Response describing what a promo code grants: reward type, integer value and vendor text, as
 * returned by GetPromoCodeValueInfo.
 */
using System;
using ApiClient.DTO.Enums;

namespace ApiClient.DTO.PromoCodes
{
    public class PromoCodeValueInfoDTO : DTOBase
    {
        public Guid Id { get; set; }

        public PromoCodeRewardType RewardType { get; set; }

        public int Value { get; set; }

        public string VendorName { get; set; }

        public string VendorMessage { get; set; }
    }
}
