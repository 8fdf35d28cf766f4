/*
 * Achievements backup summary; its ModificationDate is nullable, while the points count is not.
 */
using System;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class AchievementsBackupInfoDTO : DTOBase
	{
		public DateTime? ModificationDate { get; set; }

		public int SynchronizedWelrazoPoints { get; set; }
	}
}
