/*
 * Holds playlist backup DTO data alongside a list of full audio track file paths.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using System.Collections.Generic;

namespace Welrazo.WelrazoCloud.Models
{
    public class LocalDataToDtoMappingResult
    {
        public WelrazoPlaylistsDTO? WelrazoPlaylistsData { get; set; }
        public List<string>? AudioTracksFullPaths { get; set; }
    }
}
