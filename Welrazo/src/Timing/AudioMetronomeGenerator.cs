/*
 * Renders a whole metronome model offline into two PCM streams. One is a click track at fixed 44.1
 * kHz, 16-bit stereo. The other is an optional speech track that voices marker names in the speech
 * engine's own format. RenderMetronome first writes both headers, with sizes computed by
 * CalculateOutputFileByteCount, then walks every sequence and loop, writing one bar at a time to
 * each stream. Note lengths come from CalculateSingleNoteSamplesCount, and the cut sound and
 * silence arrays are rebuilt only when tempo or denominator changes; these arrays, the last tempo
 * and denominator, and the current utterance with its read position are instance state kept
 * between bars and between calls.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.Strings;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Shared.PlatformComponents.TextToSpeech.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welrazo.Timing
{
    public class AudioMetronomeGenerator : IAudioMetronomeGenerator
    {
        /// <summary>
        /// Format of the click track; the same three values feed both the header size and the
        /// per-note byte count, so they must stay in step.
        /// </summary>
        private const int MetronomeTrackSampleRate = 44100;
        private const int MetronomeTrackBitDepth = 16;
        private const int MetronomeTrackChannelCount = 2;

        private ISpeechEngine _speechEngine;

        /// <summary>
        /// Tempo and denominator of the last sequence whose arrays were built; starting at 0 forces
        /// a rebuild on the first sequence, and the values persist across RenderMetronome calls on
        /// the same instance.
        /// </summary>
        private int _recentBarBarBase;
        private int _recentBarTempo;
        /// <summary>
        /// Source sounds cut by RecreateFromIndices to one note's byte length for the current tempo
        /// and denominator; RenderSequenceBar writes each of them whole.
        /// </summary>
        private byte[] _cowbellSoundSamplesWithTempoCut;
        private byte[] _accentSoundSamplesWithTempoCut;
        private byte[] _helperSoundSamplesWithTempoCut;
        private byte[] _metronomeSilenceSamples;
        /// <summary>
        /// Zeroed buffer one speech note long; besides filling silent notes, its length is the
        /// chunk size used to step through an utterance.
        /// </summary>
        private byte[] _oneNoteUtteranceSilenceSamples;
        /// <summary>
        /// Audio of the latest marker name and how far into it has been written; the remainder
        /// carries over into later notes and bars until it runs out.
        /// </summary>
        private byte[] _recentUtteranceBuffer;
        private int _utteranceBufferPosition;

        public AudioMetronomeGenerator(ISpeechEngine speechEngine)
        {
            _speechEngine = speechEngine;

            _recentBarBarBase = 0;
            _recentBarTempo = 0;
            _cowbellSoundSamplesWithTempoCut = null;
            _accentSoundSamplesWithTempoCut = null;
            _helperSoundSamplesWithTempoCut = null;
            _metronomeSilenceSamples = null;
            _oneNoteUtteranceSilenceSamples = null;
            _recentUtteranceBuffer = null;
            _utteranceBufferPosition = 0;

            // Locale, volume and pan are set before Initialize, so the engine is configured before
            // the first RenderUtterance.
            InitializeSpeechEngine();
        }

        public async Task<AudioMetronomeGeneratorOutputResult> RenderMetronome(Stream metronomeDestination, Stream speechDestination, MetronomeModel metronome,
            int metronomeMarkerReadingOffset, byte[] cowbellSoundSamples, byte[] accentSoundSamples, byte[] helperSoundSamples)
        {
            // An absent or empty sequence list writes nothing to either stream, not even headers.
            if (metronome.MetronomeSequences == null || !metronome.MetronomeSequences.Any())
            {
                return AudioMetronomeGeneratorOutputResult.InvalidInput;
            }

            // A throwaway utterance used only to learn the engine's sample rate, bit depth and
            // channel count; a null result means no speech track, so the speech stream is left
            // untouched and the result reports the metronome only.
            RenderedUtteranceData testSpeech = await _speechEngine.RenderUtterance("test").ConfigureAwait(false);

            // Headers must precede the data, so the total size is computed up front with the same
            // per-note formula the rendering loop uses.
            int metronomeFileByteCount = CalculateOutputFileByteCount(metronome, MetronomeTrackSampleRate,
                MetronomeTrackBitDepth, MetronomeTrackChannelCount);
            AudioDataOperations.WritePcmDataHeaders(metronomeDestination, metronomeFileByteCount, MetronomeTrackSampleRate,
                MetronomeTrackBitDepth, MetronomeTrackChannelCount);

            if (testSpeech != null)
            {
                int speechFileByteCount = CalculateOutputFileByteCount(metronome, testSpeech.SampleRate,
                    testSpeech.BitDepth, testSpeech.ChannelCount);
                AudioDataOperations.WritePcmDataHeaders(speechDestination, speechFileByteCount, testSpeech.SampleRate,
                    testSpeech.BitDepth, testSpeech.ChannelCount);
            }

            int currentBarNumber = 0;
            MetronomeMarkerModel currentMarker = null;
            foreach (MetronomeSequenceModel sequence in metronome.MetronomeSequences)
            {
                // Arrays are rebuilt only when tempo or denominator differs from the previous
                // sequence; a change of pattern or numerator alone reuses them, since note length
                // depends only on those two.
                if (_recentBarBarBase != sequence.MeterDenominator || _recentBarTempo != sequence.Tempo)
                {
                    _recentBarBarBase = sequence.MeterDenominator;
                    _recentBarTempo = sequence.Tempo;

                    int singleNoteSamplesCount = CalculateSingleNoteSamplesCount(sequence.Tempo, sequence.MeterDenominator,
                        MetronomeTrackSampleRate, MetronomeTrackBitDepth, MetronomeTrackChannelCount);
                    RecreateMetronomeSoundsSubsetArrays(singleNoteSamplesCount, cowbellSoundSamples, accentSoundSamples,
                        helperSoundSamples);

                    if (testSpeech != null)
                    {
                        // The speech track gets its own note length in its own format, so both
                        // tracks spend the same duration on each note.
                        int speechSilenceSamplesCount = CalculateSingleNoteSamplesCount(sequence.Tempo, sequence.MeterDenominator,
                            testSpeech.SampleRate, testSpeech.BitDepth, testSpeech.ChannelCount);
                        RecreateSpeechSilenceSamplesArray(speechSilenceSamplesCount);
                    }
                }

                for (int currentLoopNumber = 0; currentLoopNumber < sequence.LoopCount; currentLoopNumber++)
                {
                    // Bar numbers are 1-based and count every loop of every sequence, including
                    // sequences whose empty pattern writes nothing.
                    currentBarNumber++;
                    // A marker fires when its BarNumber minus the offset equals the bar; e.g. with
                    // offset 1, a marker at BarNumber 3 fires on the second rendered bar. With
                    // duplicates, the first in list order wins.
                    currentMarker = metronome.MetronomeMarkers.FirstOrDefault(m => m.BarNumber - metronomeMarkerReadingOffset == currentBarNumber);
                    if (testSpeech != null)
                    {
                        // Speech is written before the bar so both streams advance by one bar per
                        // loop iteration.
                        await RenderSequenceSpeech(speechDestination, sequence, currentMarker).ConfigureAwait(false);
                    }

                    await RenderSequenceBar(metronomeDestination, sequence).ConfigureAwait(false);
                }
            }

            return testSpeech != null ? AudioMetronomeGeneratorOutputResult.RenderedMetronomeWithUtterance : AudioMetronomeGeneratorOutputResult.RenderedMetronomeOnly;
        }

        /// <summary>
        /// Sums bytes rather than samples: per-note bytes times pattern length times loop count,
        /// skipping empty patterns just as the renderers do. E.g. 22050 bytes per note, pattern
        /// "3121" and 2 loops give 22050 × 4 × 2 = 176400.
        /// </summary>
        private int CalculateOutputFileByteCount(MetronomeModel metronome, int sampleRate, int bitDepth, int channelsCount)
        {
            int result = 0;
            foreach (MetronomeSequenceModel sequence in metronome.MetronomeSequences)
            {
                if (!string.IsNullOrEmpty(sequence.BeatPattern))
                {
                    int singleBarSamplesCount = CalculateSingleNoteSamplesCount(sequence.Tempo, sequence.MeterDenominator,
                        sampleRate, bitDepth, channelsCount) * sequence.BeatPattern.Length;
                    for (int currentLoopNumber = 0; currentLoopNumber < sequence.LoopCount; currentLoopNumber++)
                    {
                        result += singleBarSamplesCount;
                    }
                }
            }

            return result;
        }

        private void InitializeSpeechEngine()
        {
            _speechEngine.SetLocale(AppResources.Culture.Name);
            _speechEngine.Volume = StaticValues.Settings.SpeechSynthesisVolumePercent;
            switch (StaticValues.Settings.MetronomeSoundBalance)
            {
                // Pan runs from -1 (left) through 0 (centre) to 1 (right); any other balance
                // setting centres the speech.
                case MetronomeSoundBalance.Left: _speechEngine.Pan = -1; break;
                case MetronomeSoundBalance.Right: _speechEngine.Pan = 1; break;
                default: _speechEngine.Pan = 0; break;
            }

            _speechEngine.Initialize();
        }

        /// <summary>
        /// Bytes for one beat at the given tempo, split among the helper notes the denominator
        /// implies. E.g. tempo 120, 44100 Hz, 16-bit stereo: 0.5 s × 44100 × 2 × 2 = 88200 bytes,
        /// and a divisor of 4 gives 22050. bitDepth / 8 is integer division.
        /// </summary>
        private static int CalculateSingleNoteSamplesCount(int tempo, int barBase, int sampleRate, int bitDepth, int channelCount)
        {
            double result = (60.0 / tempo) * sampleRate * (bitDepth / 8) * channelCount;

            int helperNotesCount = StaticHelpers.CalculateHelperNotesCount(barBase);
            // The cast binds to result before the division, so the division is integer and
            // truncates.
            int resultInt = (int)result / helperNotesCount;

            if (resultInt > 0)
            {
                // An odd count is lowered by one, e.g. 22051 to 22050, so the two bytes of a
                // 16-bit sample are never split at a note boundary; zero and negative counts pass
                // through unchanged.
                if (resultInt % 2 != 0) //in my experience byte arrays are equal or longer than if cut with this method
                {
                    resultInt -= 1;
                }
            }

            return resultInt;
        }

        /// <summary>
        /// All four per-note arrays are rebuilt together so every beat kind writes the same number
        /// of bytes.
        /// </summary>
        private void RecreateMetronomeSoundsSubsetArrays(int samplesCount, byte[] cowbellSoundSamples, byte[] accentSoundSamples, byte[] helperSoundSamples)
        {
            _cowbellSoundSamplesWithTempoCut = cowbellSoundSamples.RecreateFromIndices(0, samplesCount);
            _accentSoundSamplesWithTempoCut = accentSoundSamples.RecreateFromIndices(0, samplesCount);
            _helperSoundSamplesWithTempoCut = helperSoundSamples.RecreateFromIndices(0, samplesCount);
            _metronomeSilenceSamples = new byte[samplesCount];
            for (int i = 0; i < _metronomeSilenceSamples.Length; i++)
            {
                _metronomeSilenceSamples[i] = (byte)0;
            }
        }

        private void RecreateSpeechSilenceSamplesArray(int samplesCount)
        {
            _oneNoteUtteranceSilenceSamples = new byte[samplesCount];
        }

        /// <summary>
        /// Writes one bar of speech, one note-length chunk per pattern character. A marker restarts
        /// the buffer with its name; without a marker the previous utterance continues from where
        /// it stopped. If rendering returns null, the buffer is null and the bar is silent.
        /// </summary>
        private async Task RenderSequenceSpeech(Stream speechDestination, MetronomeSequenceModel sequence, MetronomeMarkerModel currentMarker)
        {
            if (string.IsNullOrEmpty(sequence.BeatPattern))
            {
                return;
            }

            if (currentMarker != null)
            {
                RenderedUtteranceData speech = await _speechEngine.RenderUtterance(currentMarker.Name).ConfigureAwait(false);
                _recentUtteranceBuffer = speech?.UtteranceBuffer;
                _utteranceBufferPosition = 0;
            }

            for (int i = 0; i < sequence.BeatPattern.Length; i++)
            {
                // Once the utterance is used up, or none exists, each note gets a full silence
                // chunk so the speech track stays aligned with the click track.
                if (_recentUtteranceBuffer == null || _utteranceBufferPosition >= _recentUtteranceBuffer.Length)
                {
                    await speechDestination.WriteAsync(_oneNoteUtteranceSilenceSamples, 0, _oneNoteUtteranceSilenceSamples.Length).ConfigureAwait(false);
                    continue;
                }

                byte[] utteranceToDump = _recentUtteranceBuffer.RecreateFromIndices(_utteranceBufferPosition, _utteranceBufferPosition + _oneNoteUtteranceSilenceSamples.Length);
                await speechDestination.WriteAsync(utteranceToDump, 0, utteranceToDump.Length).ConfigureAwait(false);
                // Advances by the nominal chunk size; e.g. with 11024-byte notes, the second note
                // of an utterance reads from byte 11024.
                _utteranceBufferPosition += _oneNoteUtteranceSilenceSamples.Length;
            }
        }

        /// <summary>
        /// Writes one bar: each pattern digit picks a sound, with 3 for cowbell, 2 for accent, 1
        /// for helper and 0 for silence. Other digits write nothing for that note, and a non-digit
        /// character makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        private async Task RenderSequenceBar(Stream stream, MetronomeSequenceModel sequence)
        {
            if (string.IsNullOrEmpty(sequence.BeatPattern))
            {
                return;
            }

            string beatPattern = sequence.BeatPattern;
            for (int i = 0; i < beatPattern.Length; i++)
            {
                char c = beatPattern[i];
                switch (Convert.ToInt32(c.ToString()))
                {
                    case 3:
                        await stream.WriteAsync(_cowbellSoundSamplesWithTempoCut, 0, _cowbellSoundSamplesWithTempoCut.Length).ConfigureAwait(false);
                        break;
                    case 2:
                        await stream.WriteAsync(_accentSoundSamplesWithTempoCut, 0, _accentSoundSamplesWithTempoCut.Length).ConfigureAwait(false);
                        break;
                    case 1:
                        await stream.WriteAsync(_helperSoundSamplesWithTempoCut, 0, _helperSoundSamplesWithTempoCut.Length).ConfigureAwait(false);
                        break;
                    case 0:
                        await stream.WriteAsync(_metronomeSilenceSamples, 0, _metronomeSilenceSamples.Length).ConfigureAwait(false);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
