/*
 * Raw bytes of one chunk fetched by GetBinaryDataChunkAsync.
 */
namespace ApiClient.DTO.WelrazoLoops.Files
{
	public sealed class BinaryChunkDTO : DTOBase
	{
		public byte[] DataChunk { get; set; }
	}
}
