/*
 * Playback settings for a catalogue loop: looping, count-in bars, frame offset and the two
 * volumes, with no balance fields.
 */
namespace ApiClient.DTO.WelrazoLoops.Metadata.AudioTrackMetronomeSettings
{
	public sealed class AudioTrackMetronomeSettingsDTO : DTOBase
	{
		public bool IsLooped { get; set; }

		public int CountInBars { get; set; }

		public int AudioTrackFramesOffset { get; set; }

		public int AudioTrackVolume { get; set; }

		public int MetronomeVolume { get; set; }
	}
}
