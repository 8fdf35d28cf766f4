/*
 * A named playlist holding its metronomes in a list.
 */
using System.Collections.Generic;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class PlaylistDTO : DTOBase
	{
		public string Name { get; set; }

		public List<MetronomeDTO> Metronomes { get; set; }
	}
}
