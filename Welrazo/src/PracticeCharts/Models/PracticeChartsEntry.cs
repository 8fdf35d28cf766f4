/*
 * Defines the shared shape of a practice chart row for one period date: one integer per tempo
 * band, in steps of ten from 30 up to 400, plus an audio track number, inherited unchanged by the
 * cloud-synchronized and pending-synchronization entry types.
 */
namespace Welrazo.PracticeCharts.Models
{
    /// <summary>
    /// Abstract, so rows are created through its empty subclasses, whose type alone marks where a
    /// row came from.
    /// </summary>
    public abstract class PracticeChartsEntry
    {
        /// <summary>
        /// The summing repository joins cloud and pending rows on this string, so both sources must
        /// format it identically.
        /// </summary>
        public string EntryPeriodDate { get; set; }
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
        /// This band's name spans 390 to 400, eleven values wide, unlike the ten-wide bands before
        /// it.
        /// </summary>
        public int Tempo_390_400 { get; set; }
        public int AudioTrack { get; set; }
    }
}
