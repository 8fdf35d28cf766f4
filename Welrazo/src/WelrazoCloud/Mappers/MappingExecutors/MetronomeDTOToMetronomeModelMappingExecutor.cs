/*
 * Builds a shallow MetronomeModel from a cloud DTO. It leaves the sequence and marker lists empty
 * for the caller to fill, and it does not map the settings.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;
using System.Collections.Generic;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class MetronomeDTOToMetronomeModelMappingExecutor : IMappingExecutor<MetronomeDTO, MetronomeModel>
    {
        public MetronomeModel Map(MetronomeDTO source)
        {
            if(source == null)
            {
                // A null DTO throws ArgumentException.
                throw new ArgumentException("source");
            }

            return new MetronomeModel
            {                
                AudioTrackFullPath = source.HasAudioTrack ? "audio" : null,
                Name = source.Name,
                PositionOnPlaylist = source.PositionOnPlaylist,
                EncryptedLoopId = source.EncryptedLoopId,
                SequenceCount = source.MetronomeSequences?.Count ?? 0,
                MetronomeMarkers = new List<MetronomeMarkerModel>(),
                MetronomeSequences = new List<MetronomeSequenceModel>()
            };
        }
    }
}
