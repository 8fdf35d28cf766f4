/*
 * Holds the tempo, meter and beat pattern that MetronomeRenderer reads on every tick, in volatile
 * fields so values written on one thread are seen by the renderer's streaming thread.
 */
namespace Welrazo.Timing
{
    public class MetronomeRendererMetronomeSettings
    {
        private volatile int _tempo;
        private volatile int _meterNumerator;
        private volatile int _meterDenominator;
        private volatile string _beatPattern;

        public int Tempo
        {
            get => _tempo;
            set => _tempo = value;
        }
        public int MeterNumerator
        {
            get => _meterNumerator;
            set => _meterNumerator = value;
        }
        public int MeterDenominator
        {
            get => _meterDenominator;
            set => _meterDenominator = value;
        }
        public string BeatPattern
        {
            get => _beatPattern;
            set => _beatPattern = value;
        }

        /// <summary>
        /// Defaults describe 8/8 at 120 BPM; the eight-digit pattern matches the numerator, opening
        /// with a cowbell and then alternating helper and accent.
        /// </summary>
        public MetronomeRendererMetronomeSettings()
        {
            Tempo = 120;
            MeterNumerator = 8;
            MeterDenominator = 8;
            BeatPattern = "31212121";
        }
    }
}
