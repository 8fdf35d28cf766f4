/*
 * Builds a shallow MetronomeDTO from a model. It computes the audio flag from the model and leaves
 * the marker and sequence lists empty for the caller to fill.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;
using System.Collections.Generic;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class MetronomeModelToMetronomeDTOMappingExecutor : IMappingExecutor<MetronomeModel, MetronomeDTO>
    {
        public MetronomeDTO Map(MetronomeModel source)
        {
            if (source == null)
            {
                // A null model throws ArgumentException.
                throw new ArgumentException("source");
            }

            return new MetronomeDTO()
            {
                HasAudioTrack = source.HasAudioTrack(),
                Name = source.Name,
                PositionOnPlaylist = source.PositionOnPlaylist,
                EncryptedLoopId = source.EncryptedLoopId,
                MetronomeMarkers = new List<MetronomeMarkerDTO>(),
                MetronomeSequences = new List<MetronomeSequenceDTO>()
            };
        }
    }
}
