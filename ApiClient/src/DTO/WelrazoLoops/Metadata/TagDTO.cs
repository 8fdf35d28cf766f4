/*
 * A tag with its display order and name, fetched per language by GetTagsAsync.
 */
using System;

namespace ApiClient.DTO.WelrazoLoops.Metadata
{
	public sealed class TagDTO : DTOBase
	{
		public Guid Id { get; set; }

		public int DisplayOrder { get; set; }

		public string Name { get; set; }
	}
}
