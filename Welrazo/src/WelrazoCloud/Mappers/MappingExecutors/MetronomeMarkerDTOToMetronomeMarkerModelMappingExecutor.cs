/*
 * Copies a marker's bar number and name from the cloud DTO into a new model; a null DTO throws
 * ArgumentException.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class MetronomeMarkerDTOToMetronomeMarkerModelMappingExecutor : IMappingExecutor<MetronomeMarkerDTO, MetronomeMarkerModel>
    {
        public MetronomeMarkerModel Map(MetronomeMarkerDTO source)
        {
            if (source == null)
            {
                throw new ArgumentException("source");
            }

            return new MetronomeMarkerModel
            {
                BarNumber = source.BarNumber,
                Name = source.Name
            };
        }
    }
}
