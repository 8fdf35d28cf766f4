/*
 * One practice-chart record for a period given as a string in EntryPeriodDate. Every other member
 * is an int: one per tempo band, named in steps of ten from 30 up to 400, plus AudioTrack. Records
 * travel in lists inside PracticeChartsDTO, both when pending entries are posted and when they are
 * paged back.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class PracticeChartsEntryDTO : DTOBase
	{
		public string EntryPeriodDate { get; set; }

		/// <summary>
		/// Band names run 30 to 39, 40 to 49 and so on, so a tempo of 125 matches the name
		/// Tempo_120_129.
		/// </summary>
		public int Tempo_30_39 { get; set; }

		public int Tempo_40_49 { get; set; }

		public int Tempo_50_59 { get; set; }

		public int Tempo_60_69 { get; set; }

		public int Tempo_70_79 { get; set; }

		public int Tempo_80_89 { get; set; }

		public int Tempo_90_99 { get; set; }

		public int Tempo_100_109 { get; set; }

		public int Tempo_110_119 { get; set; }

		public int Tempo_120_129 { get; set; }

		public int Tempo_130_139 { get; set; }

		public int Tempo_140_149 { get; set; }

		public int Tempo_150_159 { get; set; }

		public int Tempo_160_169 { get; set; }

		public int Tempo_170_179 { get; set; }

		public int Tempo_180_189 { get; set; }

		public int Tempo_190_199 { get; set; }

		public int Tempo_200_209 { get; set; }

		public int Tempo_210_219 { get; set; }

		public int Tempo_220_229 { get; set; }

		public int Tempo_230_239 { get; set; }

		public int Tempo_240_249 { get; set; }

		public int Tempo_250_259 { get; set; }

		public int Tempo_260_269 { get; set; }

		public int Tempo_270_279 { get; set; }

		public int Tempo_280_289 { get; set; }

		public int Tempo_290_299 { get; set; }

		public int Tempo_300_309 { get; set; }

		public int Tempo_310_319 { get; set; }
		
		public int Tempo_320_329 { get; set; }

		public int Tempo_330_339 { get; set; }

		public int Tempo_340_349 { get; set; }

		public int Tempo_350_359 { get; set; }

		public int Tempo_360_369 { get; set; }

		public int Tempo_370_379 { get; set; }

		public int Tempo_380_389 { get; set; }

		/// <summary>
		/// This last band's name ends at 400, not 399, so it spans eleven tempos.
		/// </summary>
		public int Tempo_390_400 { get; set; }

		public int AudioTrack { get; set; }
	}
}
