namespace ApiClient.DTO.WelrazoLoops.Metadata.MetronomeSequences
{
	/// <summary>
	/// One tempo and meter block of a loop's metronome.
	/// </summary>
	public sealed class MetronomeSequenceDTO : DTOBase
	{
		public int Tempo { get; set; }

		/// <summary>
		/// With MeterDenominator this forms the time signature, for example 7 over 8.
		/// </summary>
		public int MeterNumerator { get; set; }

		public int MeterDenominator { get; set; }

		public string BeatPattern { get; set; }

		/// <summary>
		/// -1 means this is the last sequence on the metronome, 0 the first, 1 is the second, and so forth
		/// </summary>
		public int SequencePosition { get; set; }

		/// <summary>
		/// How many times the block repeats before the next one starts.
		/// </summary>
		public int LoopCount { get; set; }
	}
}
