using System;

namespace ApiClient.DTO.WelrazoCloudBackups
{
	/// <summary>
	/// Same shape as the loop-side MetronomeSequenceDTO, but a separate type. Keep the two in step
	/// when you change fields.
	/// </summary>
	public class MetronomeSequenceDTO : DTOBase
	{
		public int Tempo { get; set; }

		public int MeterNumerator { get; set; }

		public int MeterDenominator { get; set; }

		public string BeatPattern { get; set; }

		/// <summary>
		/// -1 means this is the last sequence on the metronome, 0 the first, 1 is the second, and so forth
		/// </summary>
		public int SequencePosition { get; set; }

		public int LoopCount { get; set; }
	}
}
