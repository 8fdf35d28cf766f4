using System;

namespace Welrazo.PracticeCharts.Models
{
    /// <summary>
    /// One period's cloud entry and pending entry added column by column. Either side may be null,
    /// for a period found in one store only.
    /// </summary>
    public class SummedPracticeChartsEntry : PracticeChartsEntry
    {
        /// <summary>
        /// All the practice seconds of the period: every tempo range plus the audio track time.
        /// </summary>
        public int Sum => Tempo_30_39 + Tempo_40_49 + Tempo_50_59 + Tempo_60_69 + Tempo_70_79 + Tempo_80_89 +
            Tempo_90_99 + Tempo_100_109 + Tempo_110_119 + Tempo_120_129 + Tempo_130_139 + Tempo_140_149 +
            Tempo_150_159 + Tempo_160_169 + Tempo_170_179 + Tempo_180_189 + Tempo_190_199 + Tempo_200_209 +
            Tempo_210_219 + Tempo_220_229 + Tempo_230_239 + Tempo_240_249 + Tempo_250_259 + Tempo_260_269 +
            Tempo_270_279 + Tempo_280_289 + Tempo_290_299 + Tempo_300_309 + Tempo_310_319 + Tempo_320_329 +
            Tempo_330_339 + Tempo_340_349 + Tempo_350_359 + Tempo_360_369 + Tempo_370_379 + Tempo_380_389 +
            Tempo_390_400 + AudioTrack;

        /// <summary>
        /// When both entries are null, the period date is null and every column is 0. Example: a
        /// cloud Tempo_60_69 of 120 seconds and a pending one of 45 give 165.
        /// </summary>
        public SummedPracticeChartsEntry(WelrazoCloudSynchronizedPracticeChartsEntry cloudEntry, PendingSynchronizationPracticeChartsEntry localEntry)
        {
            // The cloud entry's date is taken when it exists; the pending entry's date is then not
            // compared with it.
            EntryPeriodDate = cloudEntry?.EntryPeriodDate ?? localEntry?.EntryPeriodDate;
            // Every tempo column and AudioTrack are added here. A column added to
            // PracticeChartsEntry must be added both here and to Sum, or it drops out of the
            // total.
            Tempo_30_39 = Add(cloudEntry, localEntry, e => e.Tempo_30_39);
            Tempo_40_49 = Add(cloudEntry, localEntry, e => e.Tempo_40_49);
            Tempo_50_59 = Add(cloudEntry, localEntry, e => e.Tempo_50_59);
            Tempo_60_69 = Add(cloudEntry, localEntry, e => e.Tempo_60_69);
            Tempo_70_79 = Add(cloudEntry, localEntry, e => e.Tempo_70_79);
            Tempo_80_89 = Add(cloudEntry, localEntry, e => e.Tempo_80_89);
            Tempo_90_99 = Add(cloudEntry, localEntry, e => e.Tempo_90_99);
            Tempo_100_109 = Add(cloudEntry, localEntry, e => e.Tempo_100_109);
            Tempo_110_119 = Add(cloudEntry, localEntry, e => e.Tempo_110_119);
            Tempo_120_129 = Add(cloudEntry, localEntry, e => e.Tempo_120_129);
            Tempo_130_139 = Add(cloudEntry, localEntry, e => e.Tempo_130_139);
            Tempo_140_149 = Add(cloudEntry, localEntry, e => e.Tempo_140_149);
            Tempo_150_159 = Add(cloudEntry, localEntry, e => e.Tempo_150_159);
            Tempo_160_169 = Add(cloudEntry, localEntry, e => e.Tempo_160_169);
            Tempo_170_179 = Add(cloudEntry, localEntry, e => e.Tempo_170_179);
            Tempo_180_189 = Add(cloudEntry, localEntry, e => e.Tempo_180_189);
            Tempo_190_199 = Add(cloudEntry, localEntry, e => e.Tempo_190_199);
            Tempo_200_209 = Add(cloudEntry, localEntry, e => e.Tempo_200_209);
            Tempo_210_219 = Add(cloudEntry, localEntry, e => e.Tempo_210_219);
            Tempo_220_229 = Add(cloudEntry, localEntry, e => e.Tempo_220_229);
            Tempo_230_239 = Add(cloudEntry, localEntry, e => e.Tempo_230_239);
            Tempo_240_249 = Add(cloudEntry, localEntry, e => e.Tempo_240_249);
            Tempo_250_259 = Add(cloudEntry, localEntry, e => e.Tempo_250_259);
            Tempo_260_269 = Add(cloudEntry, localEntry, e => e.Tempo_260_269);
            Tempo_270_279 = Add(cloudEntry, localEntry, e => e.Tempo_270_279);
            Tempo_280_289 = Add(cloudEntry, localEntry, e => e.Tempo_280_289);
            Tempo_290_299 = Add(cloudEntry, localEntry, e => e.Tempo_290_299);
            Tempo_300_309 = Add(cloudEntry, localEntry, e => e.Tempo_300_309);
            Tempo_310_319 = Add(cloudEntry, localEntry, e => e.Tempo_310_319);
            Tempo_320_329 = Add(cloudEntry, localEntry, e => e.Tempo_320_329);
            Tempo_330_339 = Add(cloudEntry, localEntry, e => e.Tempo_330_339);
            Tempo_340_349 = Add(cloudEntry, localEntry, e => e.Tempo_340_349);
            Tempo_350_359 = Add(cloudEntry, localEntry, e => e.Tempo_350_359);
            Tempo_360_369 = Add(cloudEntry, localEntry, e => e.Tempo_360_369);
            Tempo_370_379 = Add(cloudEntry, localEntry, e => e.Tempo_370_379);
            Tempo_380_389 = Add(cloudEntry, localEntry, e => e.Tempo_380_389);
            Tempo_390_400 = Add(cloudEntry, localEntry, e => e.Tempo_390_400);
            AudioTrack = Add(cloudEntry, localEntry, e => e.AudioTrack);
        }

        /// <summary>
        /// A null entry counts as 0 for the column, so a period found in one store keeps that
        /// store's values unchanged. In an unchecked context a total past int.MaxValue wraps to a
        /// negative number.
        /// </summary>
        private static int Add(PracticeChartsEntry first, PracticeChartsEntry second, Func<PracticeChartsEntry, int> column)
        {
            return (first != null ? column(first) : 0) + (second != null ? column(second) : 0);
        }
    }
}
