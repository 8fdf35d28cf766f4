/*
 * Builds the telemetry DTO for a loop interaction event by copying its client, loop, price and
 * purchase fields. A null event throws ArgumentException instead of producing a DTO.
 */
using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using ApiClient.DTO.WelrazoLoops.Telemetry;
using System;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
    public class LoopInteractionEventToLoopInteractionEventDTOMappingExecutor : IMappingExecutor<LoopInteractionEvent, LoopInteractionEventDTO>
    {
        public LoopInteractionEventDTO Map(LoopInteractionEvent source)
        {
            if (source == default(LoopInteractionEvent)) throw new ArgumentException(nameof(source));
            // InteractionType reaches InteractionTypeDTO through an explicit cast rather than by
            // name, so both types must agree on how each value is represented.
            return new LoopInteractionEventDTO
            {
                ApiClientId = source.ApiClientId,
                InteractionType = (InteractionTypeDTO)source.InteractionType,
                LoopId = source.LoopId,
                PriceTier = source.PriceTier,
                ProductId = source.ProductId,
                PurchaseValue = source.PurchaseValue,
                PurchaseCurrency = source.PurchaseCurrency
            };
        }
    }
}
