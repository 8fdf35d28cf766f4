/*
 * Playlists backup summary: a version, a nullable modification date, and the playlist and
 * metronome counts.
 */
using System;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class PlaylistsBackupInfoDTO : DTOBase
	{
		public int Version { get; set; }

		public DateTime? ModificationDate { get; set; }

		public int PlaylistsCount { get; set; }

		public int MetronomesCount { get; set; }
	}
}
