using System;

namespace ApiClient.DTO.WelrazoLoops.Metadata
{
	/// <summary>
	/// The short form of a loop for lists. It carries no sequences or files, only the first tempo
	/// and a single description.
	/// </summary>
	public sealed class LoopHeaderDTO : DTOBase
	{
		public Guid Id { get; set; }

		public DateTime CreationDate { get; set; }

		public string ShareId { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Same 0 to 255 range as LoopDetailsDTO.PriceTier.
		/// </summary>
		public byte PriceTier { get; set; }

		public int CalculatedLengthSeconds { get; set; }

		/// <summary>
		/// The first metronome sequence's tempo, used to show the loop tempo in the loops list.
		/// </summary>
		public int FirstSequenceTempo { get; set; }

		public string Description { get; set; }

		public Guid[] TagIds { get; set; }

		public string LoopVendorDisplayName { get; set; }
	}
}
