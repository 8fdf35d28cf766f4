/*
 * Preview size measured both as metronome bars and as a byte count of the binary.
 */
namespace ApiClient.DTO.WelrazoLoops.Metadata
{
	public sealed class LoopPreviewLengthDTO : DTOBase
	{
		public int MetronomeBarsCount { get; set; }

		public long BinaryBytesCount { get; set; }
	}
}
