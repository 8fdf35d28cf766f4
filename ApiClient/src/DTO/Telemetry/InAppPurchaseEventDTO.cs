/*
 * Telemetry body recording a purchase by product code and hours amount for one client.
 */
using System;

namespace ApiClient.DTO.Telemetry
{
    public class InAppPurchaseEventDTO: DTOBase
    {
        public string ProductCode { get; set; }


        public int HoursAmount { get; set; }


        public Guid ApiClientId { get; set; }
    }
}
