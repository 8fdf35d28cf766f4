/*
 * Copies a tag DTO's Id, DisplayOrder and Name into a new LoopTag. A null source throws
 * ArgumentException instead of producing a tag.
 */
using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using ApiClient.DTO.WelrazoLoops.Metadata;
using System;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
    public class TagDTOToLoopTagMappingExecutor : IMappingExecutor<TagDTO, LoopTag>
    {
        public LoopTag Map(TagDTO source)
        {
            if (source == default(TagDTO)) throw new ArgumentException(nameof(source));

            LoopTag result = new LoopTag
            {
                Id = source.Id,
                DisplayOrder = source.DisplayOrder,
                Name = source.Name
            };

            return result;
        }
    }
}
