/*
 * Full playlists backup, posted by PostWelrazoBackup and returned by GetWelrazoBackup.
 */
using System.Collections.Generic;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class WelrazoPlaylistsDTO : DTOBase
	{
		public List<PlaylistDTO> Playlists { get; set; }
	}
}
