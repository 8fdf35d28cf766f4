/*
 * A named marker placed at a bar number within a metronome.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class MetronomeMarkerDTO : DTOBase
	{
		public int BarNumber { get; set; }

		public string Name { get; set; }
	}
}
