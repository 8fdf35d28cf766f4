/*
 * Result of GetWelrazoBackupVersionInfo: a version, a nullable creation date, and the playlist and
 * metronome counts.
 */
using System;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class WelrazoBackupVersionInfoDTO : DTOBase
	{
		public int Version { get; set; }

		public DateTime? CreationDate { get; set; }

		public int PlaylistsCount { get; set; }

		public int MetronomesCount { get; set; }
	}
}
