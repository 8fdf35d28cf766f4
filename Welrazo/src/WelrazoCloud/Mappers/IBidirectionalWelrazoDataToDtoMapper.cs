/*
 * Declares two-way mapping between locally stored playlists and the cloud playlist DTO; the
 * local-to-DTO direction returns a result object instead of the bare DTO.
 */
using System.Collections.Generic;
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.WelrazoCloud.Models;
using Welrazo.Models;

namespace Welrazo.WelrazoCloud.Mappers
{
    public interface IBidirectionalWelrazoDataToDtoMapper
    {
        LocalDataToDtoMappingResult DeepMapLocalToDTO(List<PlaylistModel> deepReadStoredPlaylists);

        List<PlaylistModel> DeepMapDTOToLocal(WelrazoPlaylistsDTO welrazoPlaylists);
    }
}
