/*
 * Records a user interaction with a loop: the client id, the kind of interaction, the loop and its
 * price tier, plus a product id, a decimal purchase value and a currency.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopInteractionEvent
    {
        #region Properties

        public Guid ApiClientId { get; set; }

        public LoopInteractionType InteractionType { get; set; }

        public Guid LoopId { get; set; }

        public byte PriceTier { get; set; }

        public string ProductId { get; set; }

        public decimal PurchaseValue { get; set; }

        public string PurchaseCurrency { get; set; }

        #endregion
    }
}
