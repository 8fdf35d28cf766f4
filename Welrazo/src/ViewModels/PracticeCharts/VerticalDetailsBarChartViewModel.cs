/*
 * Exposes one summed practice-chart entry to a vertical details bar chart, with each property
 * passing straight through to the matching member of the source. The tempo properties cover
 * ten-value bands from 30 up to 389, followed by 390_400, and AudioTrack and Sum are passed
 * through the same way. Values are read on every access and no change notifications are raised, so
 * showing different data means constructing a new instance.
 */
namespace Welrazo.ViewModels.PracticeCharts
{
    public class VerticalDetailsBarChartViewModel : FormsHelper.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Set only in the constructor; with a null source every property getter throws.
        /// </summary>
        private Welrazo.PracticeCharts.Models.SummedPracticeChartsEntry _sourceData;
        public Welrazo.PracticeCharts.Models.SummedPracticeChartsEntry SourceData { get { return _sourceData; } }


        /// <summary>
        /// Each getter reads the source on every access, so it reflects later changes to the entry,
        /// but bindings are not told of them.
        /// </summary>
        public int Tempo_30_39 { get { return _sourceData.Tempo_30_39; } }
        public int Tempo_40_49 { get { return _sourceData.Tempo_40_49; } }
        public int Tempo_50_59 { get { return _sourceData.Tempo_50_59; } }
        public int Tempo_60_69 { get { return _sourceData.Tempo_60_69; } }
        public int Tempo_70_79 { get { return _sourceData.Tempo_70_79; } }
        public int Tempo_80_89 { get { return _sourceData.Tempo_80_89; } }
        public int Tempo_90_99 { get { return _sourceData.Tempo_90_99; } }

        public int Tempo_100_109 { get { return _sourceData.Tempo_100_109; } }
        public int Tempo_110_119 { get { return _sourceData.Tempo_110_119; } }
        public int Tempo_120_129 { get { return _sourceData.Tempo_120_129; } }
        public int Tempo_130_139 { get { return _sourceData.Tempo_130_139; } }
        public int Tempo_140_149 { get { return _sourceData.Tempo_140_149; } }
        public int Tempo_150_159 { get { return _sourceData.Tempo_150_159; } }
        public int Tempo_160_169 { get { return _sourceData.Tempo_160_169; } }
        public int Tempo_170_179 { get { return _sourceData.Tempo_170_179; } }
        public int Tempo_180_189 { get { return _sourceData.Tempo_180_189; } }
        public int Tempo_190_199 { get { return _sourceData.Tempo_190_199; } }

        public int Tempo_200_209 { get { return _sourceData.Tempo_200_209; } }
        public int Tempo_210_219 { get { return _sourceData.Tempo_210_219; } }
        public int Tempo_220_229 { get { return _sourceData.Tempo_220_229; } }
        public int Tempo_230_239 { get { return _sourceData.Tempo_230_239; } }
        public int Tempo_240_249 { get { return _sourceData.Tempo_240_249; } }
        public int Tempo_250_259 { get { return _sourceData.Tempo_250_259; } }
        public int Tempo_260_269 { get { return _sourceData.Tempo_260_269; } }
        public int Tempo_270_279 { get { return _sourceData.Tempo_270_279; } }
        public int Tempo_280_289 { get { return _sourceData.Tempo_280_289; } }
        public int Tempo_290_299 { get { return _sourceData.Tempo_290_299; } }

        public int Tempo_300_309 { get { return _sourceData.Tempo_300_309; } }
        public int Tempo_310_319 { get { return _sourceData.Tempo_310_319; } }
        public int Tempo_320_329 { get { return _sourceData.Tempo_320_329; } }
        public int Tempo_330_339 { get { return _sourceData.Tempo_330_339; } }
        public int Tempo_340_349 { get { return _sourceData.Tempo_340_349; } }
        public int Tempo_350_359 { get { return _sourceData.Tempo_350_359; } }
        public int Tempo_360_369 { get { return _sourceData.Tempo_360_369; } }
        public int Tempo_370_379 { get { return _sourceData.Tempo_370_379; } }
        public int Tempo_380_389 { get { return _sourceData.Tempo_380_389; } }
        public int Tempo_390_400 { get { return _sourceData.Tempo_390_400; } }

        /// <summary>
        /// Both come straight from the entry; nothing here adds up the bands to produce Sum.
        /// </summary>
        public int AudioTrack { get { return _sourceData.AudioTrack; } }
        public int Sum { get { return _sourceData.Sum; } }

        /// <summary>
        /// The source must be non-null before any property is read, and it is kept as the only
        /// state of the view model.
        /// </summary>
        public VerticalDetailsBarChartViewModel(Welrazo.PracticeCharts.Models.SummedPracticeChartsEntry source)
        {
            _sourceData = source;
        }
    }
}
