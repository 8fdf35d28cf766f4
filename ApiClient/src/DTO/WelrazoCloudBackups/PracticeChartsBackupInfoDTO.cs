using System;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	/// <summary>
	/// Only a date. Entries are fetched by paging through GetWelrazoPracticeChartsEntries.
	/// </summary>
	public class PracticeChartsBackupInfoDTO : DTOBase
	{
		public DateTime? ModificationDate { get; set; }
	}
}
