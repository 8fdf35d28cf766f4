/*
 * Answer to GetLoopIdFromShareIdAsync, pairing a share id with its loop Guid.
 */
using System;

namespace ApiClient.DTO.WelrazoLoops.Metadata
{
	public sealed class LoopIdInfoDTO : DTOBase
	{
		public Guid Id { get; set; }

		public string ShareId { get; set; }
	}
}
