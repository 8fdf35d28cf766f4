/*
 * Builds a shallow PlaylistModel from a cloud DTO, keeping the name and deriving the track count.
 * The Metronomes list starts empty for the deep mapper to fill.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;
using System.Collections.Generic;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class PlaylistDTOToPlaylistModelMappingExecutor : IMappingExecutor<PlaylistDTO, PlaylistModel>
    {
        public PlaylistModel Map(PlaylistDTO source)
        {
            if (source == null)
            {
                throw new ArgumentException("source");
            }

            return new PlaylistModel
            {
                Name = source.Name,
                TrackCount = source.Metronomes?.Count ?? 0,
                Metronomes = new List<MetronomeModel>()
            };
        }
    }
}
