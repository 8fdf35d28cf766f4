/*
 * Full metadata of one catalogue loop, returned by GetLoopDetailsAsync. It holds the loop's
 * identity and share id, price tier and length, its metronome setup and audio settings,
 * descriptions, preview length, tag ids and the ids of its binary files.
 */
using ApiClient.DTO.WelrazoLoops.Metadata.AudioTrackMetronomeSettings;
using ApiClient.DTO.WelrazoLoops.Metadata.MetronomeSequences;
using System;

namespace ApiClient.DTO.WelrazoLoops.Metadata
{
	public sealed class LoopDetailsDTO : DTOBase
	{
		public Guid Id { get; set; }

		public DateTime CreationDate { get; set; }

		public string ShareId { get; set; }

		public string Name { get; set; }

		public byte PriceTier { get; set; }

		public int CalculatedLengthSeconds { get; set; }

		public MetronomeDTO MetronomeConfiguration { get; set; }

		public AudioTrackMetronomeSettingsDTO AudioTrackMetronomeSettings { get; set; }

		public LoopDescriptionsDTO Descriptions { get; set; }

		public LoopPreviewLengthDTO PreviewLength { get; set; }

		public Guid[] TagIds { get; set; }

		/// <summary>
		/// Each id here can be passed to GetBinaryInfoAsync and GetBinaryDataChunkAsync.
		/// </summary>
		public Guid[] BinaryFileIds { get; set; }

		public string LoopVendorDisplayName { get; set; }
	}
}
