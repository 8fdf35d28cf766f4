/*
 * Builds a PlaylistDTO holding only the playlist name and an empty Metronomes list, which the deep
 * mapper fills. A null model throws ArgumentException.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;
using System.Collections.Generic;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class PlaylistModelToPlaylistDTOMappingExecutor : IMappingExecutor<PlaylistModel, PlaylistDTO>
    {
        public PlaylistDTO Map(PlaylistModel source)
        {
            if (source == null)
            {
                throw new ArgumentException("source");
            }

            return new PlaylistDTO()
            {
                Metronomes = new List<MetronomeDTO>(),
                Name = source.Name
            };
        }
    }
}
