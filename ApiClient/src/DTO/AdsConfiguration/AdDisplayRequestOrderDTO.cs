/*
 * Body of OrderAdDisplayRequest: the requesting client's id and a country code.
 */
using System;

namespace ApiClient.DTO.AdsConfiguration
{
    public class AdDisplayRequestOrderDTO : DTOBase
    {
        public Guid ApiClientId { get; set; }

        public string CountryCode { get; set; }
    }
}
