/*
 * One metronome in a backed-up playlist: its name, its playlist position, audio-track settings,
 * sequences and markers.
 */
using System.Collections.Generic;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class MetronomeDTO : DTOBase
	{
		public string Name { get; set; }

		public bool HasAudioTrack { get; set; }

		public AudioTrackMetronomeSettingsDTO AudioTrackMetronomeSettings { get; set; }

		public int PositionOnPlaylist { get; set; }

		/// <summary>
		/// The loop id is stored here as an encrypted string, not as a Guid.
		/// </summary>
		public string EncryptedLoopId { get; set; }

		public List<MetronomeSequenceDTO> MetronomeSequences { get; set; }

		public List<MetronomeMarkerDTO> MetronomeMarkers { get; set; }
	}
}
