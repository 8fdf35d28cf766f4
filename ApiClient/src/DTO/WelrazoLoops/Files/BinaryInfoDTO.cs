/*
 * File metadata: an id, an extension and a long size, which lets a reader plan chunked downloads.
 */
using System;

namespace ApiClient.DTO.WelrazoLoops.Files
{
	public sealed class BinaryInfoDTO : DTOBase
	{
		public Guid FileId { get; set; }

		public string Extension { get; set; }

		public long SizeInBytes { get; set; }
	}
}
