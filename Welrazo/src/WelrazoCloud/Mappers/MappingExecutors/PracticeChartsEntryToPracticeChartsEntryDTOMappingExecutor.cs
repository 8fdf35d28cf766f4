/*
 * Turns a local PracticeChartsEntry into a cloud PracticeChartsEntryDTO. It copies the period
 * date, every tempo-range counter and the audio-track value, one assignment per property, with no
 * conversion. This is the upload half of the pair whose download half builds a
 * WelrazoCloudSynchronizedPracticeChartsEntry. Since the properties are listed by hand, adding a
 * tempo range or field requires editing both executors to keep the round trip whole. A null entry
 * throws ArgumentException with the message "source".
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.PracticeCharts.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class PracticeChartsEntryToPracticeChartsEntryDTOMappingExecutor : IMappingExecutor<PracticeChartsEntry, PracticeChartsEntryDTO>
    {
        public PracticeChartsEntryDTO Map(PracticeChartsEntry source)
        {
            if(source == null)
            {
                throw new ArgumentException("source");
            }

            // Any DTO property not assigned here goes to the server at its default value.
            return new PracticeChartsEntryDTO
            {
                EntryPeriodDate = source.EntryPeriodDate,
                Tempo_30_39 = source.Tempo_30_39,
                Tempo_40_49 = source.Tempo_40_49,
                Tempo_50_59 = source.Tempo_50_59,
                Tempo_60_69 = source.Tempo_60_69,
                Tempo_70_79 = source.Tempo_70_79,
                Tempo_80_89 = source.Tempo_80_89,
                Tempo_90_99 = source.Tempo_90_99,
                Tempo_100_109 = source.Tempo_100_109,
                Tempo_110_119 = source.Tempo_110_119,
                Tempo_120_129 = source.Tempo_120_129,
                Tempo_130_139 = source.Tempo_130_139,
                Tempo_140_149 = source.Tempo_140_149,
                Tempo_150_159 = source.Tempo_150_159,
                Tempo_160_169 = source.Tempo_160_169,
                Tempo_170_179 = source.Tempo_170_179,
                Tempo_180_189 = source.Tempo_180_189,
                Tempo_190_199 = source.Tempo_190_199,
                Tempo_200_209 = source.Tempo_200_209,
                Tempo_210_219 = source.Tempo_210_219,
                Tempo_220_229 = source.Tempo_220_229,
                Tempo_230_239 = source.Tempo_230_239,
                Tempo_240_249 = source.Tempo_240_249,
                Tempo_250_259 = source.Tempo_250_259,
                Tempo_260_269 = source.Tempo_260_269,
                Tempo_270_279 = source.Tempo_270_279,
                Tempo_280_289 = source.Tempo_280_289,
                Tempo_290_299 = source.Tempo_290_299,
                Tempo_300_309 = source.Tempo_300_309,
                Tempo_310_319 = source.Tempo_310_319,
                Tempo_320_329 = source.Tempo_320_329,
                Tempo_330_339 = source.Tempo_330_339,
                Tempo_340_349 = source.Tempo_340_349,
                Tempo_350_359 = source.Tempo_350_359,
                Tempo_360_369 = source.Tempo_360_369,
                Tempo_370_379 = source.Tempo_370_379,
                Tempo_380_389 = source.Tempo_380_389,
                Tempo_390_400 = source.Tempo_390_400,
                AudioTrack = source.AudioTrack
            };
        }
    }
}
