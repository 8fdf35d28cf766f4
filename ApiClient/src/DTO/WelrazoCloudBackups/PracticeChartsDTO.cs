/*
 * A list of practice-chart entries, posted for sync and also returned one page at a time.
 */
using System.Collections.Generic;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class PracticeChartsDTO : DTOBase
	{
		public List<PracticeChartsEntryDTO> PracticeChartsEntries { get; set; }
	}
}
