/*
 * Catalogue metronome setup: sequences and markers only, with none of the backup MetronomeDTO's
 * playlist fields.
 */
using System.Collections.Generic;

namespace ApiClient.DTO.WelrazoLoops.Metadata.MetronomeSequences
{
	public sealed class MetronomeDTO : DTOBase
	{
		public List<MetronomeSequenceDTO> MetronomeSequences { get; set; }

		public List<MetronomeMarkerDTO> MetronomeMarkers { get; set; }
	}
}
