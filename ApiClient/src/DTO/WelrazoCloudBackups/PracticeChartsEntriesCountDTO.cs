/*
 * Total number of stored entries, which bounds paging through GetWelrazoPracticeChartsEntries.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class PracticeChartsEntriesCountDTO : DTOBase
	{
		public int PracticeChartsEntriesCount { get; set; }
	}
}
