using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using ApiClient.DTO.WelrazoLoops.Metadata;
using System;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
	/// Maps <see cref="LoopHeaderDTO"/> to <see cref="LoopHeader"/>
	public class LoopHeaderDTOToLoopHeaderMappingExecutor : IMappingExecutor<LoopHeaderDTO, LoopHeader>
    {
		/// <summary>
		/// Default mapping implementation from <see cref="LoopHeaderDTO"/> to <see cref="LoopHeader"/>
		/// </summary>
		/// <param name="source">Source object to map from</param>
		/// <returns>Mapped object</returns>
		public LoopHeader Map(LoopHeaderDTO source)
        {
            // A null DTO throws ArgumentException instead of returning null, so callers must
            // filter nulls before mapping collections.
            if (source == default(LoopHeaderDTO)) throw new ArgumentException(nameof(source));

            // The length arrives in seconds and becomes a TimeSpan, for example 90 becomes
            // 00:01:30. TagIds is assigned by reference, not copied.
            LoopHeader loopHeader = new LoopHeader
            {
                Id = source.Id,
                CreationDate = source.CreationDate,
                ShareId = source.ShareId,
                Name = source.Name,
                PriceTier = source.PriceTier,
                CalculatedLength = TimeSpan.FromSeconds(source.CalculatedLengthSeconds),
                FirstSequenceTempo = source.FirstSequenceTempo,
                Description = source.Description,
                TagIds = source.TagIds,
                LoopVendorDisplayName = source.LoopVendorDisplayName
            };

			return loopHeader;
        }
    }
}
