/*
 * A named marker at a bar number, with the same shape as the backup marker.
 */
namespace ApiClient.DTO.WelrazoLoops.Metadata.MetronomeSequences
{
	public sealed class MetronomeMarkerDTO : DTOBase
	{
		public int BarNumber { get; set; }

		public string Name { get; set; }
	}
}
