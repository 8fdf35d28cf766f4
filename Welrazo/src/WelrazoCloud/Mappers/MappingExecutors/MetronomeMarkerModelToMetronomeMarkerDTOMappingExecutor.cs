/*
 * Copies a marker's bar number and name into a new cloud DTO. The class has no access modifier, so
 * it is internal to its assembly, and a null model throws ArgumentException.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    class MetronomeMarkerModelToMetronomeMarkerDTOMappingExecutor : IMappingExecutor<MetronomeMarkerModel, MetronomeMarkerDTO>
    {
        public MetronomeMarkerDTO Map(MetronomeMarkerModel source)
        {
            if (source == null)
            {
                throw new ArgumentException("source");
            }

            return new MetronomeMarkerDTO
            {
                BarNumber = source.BarNumber,
                Name = source.Name
            };
        }
    }
}
