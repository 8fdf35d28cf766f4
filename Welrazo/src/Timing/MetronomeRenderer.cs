/*
 * Produces a metronome in real time, one tick at a time: each RenderNextTick call returns a sample
 * array for the current beat and advances the tick counter, wrapping at the meter numerator.
 * Sounds set through the three properties are cut to the tick length into per-sound caches on
 * first use, and the setters clear those caches. The tick length comes from RefreshRendererState,
 * which must run after tempo, denominator or output format change; until then it is zero. The tick
 * counter and tick length are volatile, so a streaming thread that reads them sees values written
 * from other threads.
 */
using Welrazo.Helpers;
using Welrazo.Interfaces;
using System;

namespace Welrazo.Timing
{
    public class MetronomeRenderer<TSamples> : IMetronomeRenderer<TSamples>, IDisposable
    {
        private volatile int _currentMetronomeTick;
        private volatile int _currentTickSamplesCount;

        /// <summary>
        /// Sounds cut to the current tick length; a null cache or a length mismatch makes
        /// RenderNextTick rebuild it.
        /// </summary>
        private TSamples[] _cowbelBytesCache;
        private TSamples[] _accentBytesCache;
        private TSamples[] _helperBytesCache;
        private TSamples[] _silenceBytesCache;

        private TSamples[] _cowbellSamples;
        public TSamples[] CowbellSamples
        {
            get => _cowbellSamples;
            set
            {
                _cowbellSamples = value;
                _cowbelBytesCache = null;
                // Each setter also ensures a silence source exists, so the silence cache has a
                // source once any sound has been assigned.
                RecreateSilenceSamplesIfNull();
            }
        }
        private TSamples[] _accentSamples;
        public TSamples[] AccentSamples
        {
            get => _accentSamples;
            set
            {
                _accentSamples = value;
                _accentBytesCache = null;
                RecreateSilenceSamplesIfNull();
            }
        }
        private TSamples[] _helperSamples;
        public TSamples[] HelperSamples
        {
            get => _helperSamples;
            set
            {
                _helperSamples = value;
                _helperBytesCache = null;
                RecreateSilenceSamplesIfNull();
            }
        }
        private TSamples[] _silenceSamples;

        public int TargetPlayerFrameRate { get; set; }
        public int TargetPlayerSamplesPerFrameChannel { get; set; }
        public int TargetPlayerChannels { get; set; }

        public MetronomeRendererMetronomeSettings MetronomeSettings { get; }

        public int CurrentMetronomeTick
        {
            get => _currentMetronomeTick;
            set => _currentMetronomeTick = value;
        }

        /// <summary>
        /// Length of one tick in array elements, as last computed by RefreshRendererState.
        /// </summary>
        public int CurrentTickSamplesCount => _currentTickSamplesCount;

        public MetronomeRenderer()
        {
            TargetPlayerFrameRate = 44100;
            TargetPlayerSamplesPerFrameChannel = 2;
            TargetPlayerChannels = 2;
            MetronomeSettings = new MetronomeRendererMetronomeSettings();
            _currentMetronomeTick = 0;
            _currentTickSamplesCount = 0;
        }

        public void RefreshRendererState()
        {
            _currentTickSamplesCount = AudioDataOperations.CalculateMetronomeTickSamplesCount(TargetPlayerFrameRate,
                TargetPlayerSamplesPerFrameChannel, TargetPlayerChannels,
                MetronomeSettings.Tempo, MetronomeSettings.MeterDenominator);
        }

        public TSamples[] RenderNextTick()
        {
            // Ticks past the end of the pattern, or with an unknown digit, return the silence
            // cache, which is built here if it is missing or has the wrong length.
            RecreateCacheArrayIfNullOrObsolete(_silenceSamples, _currentTickSamplesCount, ref _silenceBytesCache);
            TSamples[] result = _silenceBytesCache;
            // Tick positions past the pattern's end stay silent; e.g. pattern "3121" with
            // numerator 6 gives two silent ticks per bar.
            if (_currentMetronomeTick < MetronomeSettings.BeatPattern.Length)
            {
                // A non-digit pattern character makes Convert.ToInt32 throw a FormatException;
                // digits other than 0 to 3 leave the silence result.
                switch (Convert.ToInt32(MetronomeSettings.BeatPattern[_currentMetronomeTick].ToString()))
                {
                    case 3:
                        RecreateCacheArrayIfNullOrObsolete(CowbellSamples, _currentTickSamplesCount, ref _cowbelBytesCache);
                        result = _cowbelBytesCache;
                        break;
                    case 2:
                        RecreateCacheArrayIfNullOrObsolete(AccentSamples, _currentTickSamplesCount, ref _accentBytesCache);
                        result = _accentBytesCache;
                        break;
                    case 1:
                        RecreateCacheArrayIfNullOrObsolete(HelperSamples, _currentTickSamplesCount, ref _helperBytesCache);
                        result = _helperBytesCache;
                        break;
                    case 0:
                        result = _silenceBytesCache;
                        break;
                }
            }

            _currentMetronomeTick++;

            // Wrapping depends on the numerator, not the pattern length: with numerator 4 and
            // pattern "31212121", only the first four digits ever play.
            if (_currentMetronomeTick >= MetronomeSettings.MeterNumerator)
            {
                _currentMetronomeTick = 0;
            }

            return result;
        }

        private void RecreateSilenceSamplesIfNull()
        {
            if (_silenceSamples == null)
            {
                _silenceSamples = new TSamples[4];
            }
        }

        private void RecreateCacheArrayIfNullOrObsolete(TSamples[] sourceArray, int targetLength, ref TSamples[] cacheArray)
        {
            // The cache is rebuilt when its length differs; the sound setters clear it so a new
            // sound is picked up on the next tick.
            if (cacheArray == null || targetLength != cacheArray.Length)
            {
                cacheArray = sourceArray.RecreateFromIndices(0, targetLength);
            }
        }

        /// <summary>
        /// Drops references to all sounds and caches; setting the sound properties again recreates
        /// the silence source and lets the caches be rebuilt.
        /// </summary>
        public void Dispose()
        {
            _cowbelBytesCache = null;
            _accentBytesCache = null;
            _helperBytesCache = null;
            _silenceBytesCache = null;

            _silenceSamples = null;
            _cowbellSamples = null;
            _accentSamples = null;
            _helperSamples = null;
        }
    }
}
