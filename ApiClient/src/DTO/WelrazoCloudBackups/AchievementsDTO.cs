/*
 * Body for PostAchievements and result of GetAchievements: a list of entries.
 */
using System.Collections.Generic;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class AchievementsDTO : DTOBase
	{
		public List<AchievementEntryDTO> AchievementEntries { get; set; }		
	}
}
