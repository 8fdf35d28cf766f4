/*
 * Controls how a backed-up metronome plays with its audio track: looping, count-in, frame offset,
 * volumes and balances.
 */
using ApiClient.DTO.Enums;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class AudioTrackMetronomeSettingsDTO : DTOBase
	{
		public bool IsLooped { get; set; }

		public int CountInBars { get; set; }

		public int AudioTrackFramesOffset { get; set; }

		public bool IsUsingCustomMetronomeVolume { get; set; }

		public bool IsUsingCustomMetronomeBalance { get; set; }

		public int AudioTrackVolume { get; set; }

		public int MetronomeVolume { get; set; }

		/// <summary>
		/// Unlike the catalogue settings DTO of the same name, this one adds balances and
		/// custom-setting flags.
		/// </summary>
		public SoundBalance AudioTrackBalance { get; set; }

		public SoundBalance MetronomeSoundBalance { get; set; }
	}
}
