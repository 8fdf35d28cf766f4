/*
 * Answer to GetLoopOwnership: the loop's Guid and whether the account owns it.
 */
using System;

namespace ApiClient.DTO.WelrazoCloudLoops
{
	public sealed class LoopOwnershipDTO : DTOBase
	{
		public Guid LoopId { get; set; }

		public bool IsOwned { get; set; }
	}
}
