/*
 * Telemetry body sent to 'iaps/events' by PostLoopInteractionEventAsync, naming the client, loop,
 * interaction kind, price tier and purchase details.
 */
using System;

namespace ApiClient.DTO.WelrazoLoops.Telemetry
{
    public sealed class LoopInteractionEventDTO : DTOBase
    {
        public Guid ApiClientId { get; set; }


        public InteractionTypeDTO InteractionType { get; set; }


        public Guid LoopId { get; set; }


        public byte PriceTier { get; set; }


        public string ProductId { get; set; }


        public decimal PurchaseValue { get; set; }

        public string PurchaseCurrency { get; set; }
    }
}
