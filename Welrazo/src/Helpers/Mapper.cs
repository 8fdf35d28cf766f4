/*
 * Converts between the app's metronome, marker, sequence and playlist models and their Export
 * counterparts, in both directions. The branch is chosen from the generic type pair, not from the
 * runtime type of the source. Child collections are always created empty, so a caller rebuilding a
 * full playlist has to map each metronome, marker and sequence on its own and add them to the
 * lists. Only the import path for sequences changes values: it clamps them through StaticHelpers
 * before building the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welrazo.Models;
using FormsHelper;

namespace Welrazo.Helpers
{
    public static class Mapper
    {
        /// <summary>
        /// Compares typeof(TIn) and typeof(TOut) against eight fixed pairs and returns the new
        /// object cast back to TOut. The cast succeeds because each branch builds exactly the TOut
        /// it tested for. Any other pair, including a correct pair given in the wrong direction,
        /// reaches the ArgumentException at the end.
        /// </summary>
        public static TOut FlatMap<TIn, TOut>(TIn source) where TOut : class
        {
            if (typeof(TIn) == typeof(MetronomeSequenceModel) && typeof(TOut) == typeof(ExportMetronomeSequenceModel))
            {
                MetronomeSequenceModel sourceObject = source as MetronomeSequenceModel;

                ExportMetronomeSequenceModel exportMetronomeSequenceModel = new ExportMetronomeSequenceModel
                {
                    BeatPattern = sourceObject.BeatPattern,
                    LoopCount = sourceObject.LoopCount,
                    MeterNumerator = sourceObject.MeterNumerator,
                    MeterDenominator = sourceObject.MeterDenominator,
                    SequencePosition = sourceObject.SequencePosition,
                    Tempo = sourceObject.Tempo
                };
                return exportMetronomeSequenceModel as TOut;
            }
            else if (typeof(TIn) == typeof(MetronomeMarkerModel) && typeof(TOut) == typeof(ExportMetronomeMarkerModel))
            {
                MetronomeMarkerModel sourceObject = source as MetronomeMarkerModel;

                ExportMetronomeMarkerModel exportMetronomeMarkerModel = new ExportMetronomeMarkerModel
                {
                    BarNumber = sourceObject.BarNumber,
                    Name = sourceObject.Name
                };
                return exportMetronomeMarkerModel as TOut;
            }
            else if (typeof(TIn) == typeof(MetronomeModel) && typeof(TOut) == typeof(ExportMetronomeModel))
            {
                MetronomeModel sourceObject = source as MetronomeModel;

                // IsAudioTrack is a method on the source, so the flag stores its result at export
                // time. The marker and sequence lists are left empty for the caller to fill.
                ExportMetronomeModel exportMetronomeModel = new ExportMetronomeModel
                {
                    Name = sourceObject.Name,
                    IsAudioTrack = sourceObject.IsAudioTrack(),
                    MetronomeMarkers = new List<ExportMetronomeMarkerModel>(),
                    MetronomeSequences = new List<ExportMetronomeSequenceModel>()
                };
                return exportMetronomeModel as TOut;
            }
            else if (typeof(TIn) == typeof(PlaylistModel) && typeof(TOut) == typeof(ExportPlaylistModel))
            {
                PlaylistModel sourceObject = source as PlaylistModel;

                ExportPlaylistModel exportPlaylistModel = new ExportPlaylistModel
                {
                    Metronomes = new List<ExportMetronomeModel>(),
                    Name = sourceObject.Name,
                    TrackCount = sourceObject.TrackCount,
                };
                return exportPlaylistModel as TOut;
            }
            else if (typeof(TIn) == typeof(ExportMetronomeSequenceModel) && typeof(TOut) == typeof(MetronomeSequenceModel))
            {
                ExportMetronomeSequenceModel sourceObject = source as ExportMetronomeSequenceModel;

                // The values are copied into locals because the Correct* helpers take them by ref
                // and overwrite them. This keeps the source object unchanged.
                int tempo = sourceObject.Tempo;
                int loops = sourceObject.LoopCount;
                int bars = sourceObject.MeterNumerator;
                int barBase = sourceObject.MeterDenominator;
                string beatPattern = sourceObject.BeatPattern;

                // The clamps apply these ranges: loops 1..999, or exactly 99999 kept as is; tempo
                // 30..400; numerator 1..24. A denominator that is not 4, 8, 12, 16, 20 or 24
                // becomes 8. For example, tempo 500, numerator 30 and denominator 7 become 400, 24
                // and 8.
                StaticHelpers.CorrectMaximumMinimumLoopsValues(ref loops);
                StaticHelpers.CorrectMaximumMinimumTempoValues(ref tempo);
                StaticHelpers.CorrectMaximumMinimumMeterNumeratorValues(ref bars);
                StaticHelpers.CorrectMeterDenominatorValues(ref barBase);
                // The pattern is checked against the clamped numerator, so a clamp can invalidate
                // a pattern that was valid before. For example, numerator 30 becomes 24, and any
                // 30-character pattern is then replaced by the standard 24-beat pattern for the
                // corrected denominator.
                if (!StaticHelpers.IsBeatPatternCorrect(sourceObject.BeatPattern, bars))
                {
                    beatPattern = StaticHelpers.CreateStandardBeatPattern(bars, barBase);
                }

                MetronomeSequenceModel metronomeSequenceModel = new MetronomeSequenceModel
                {
                    MeterNumerator = bars,
                    MeterDenominator = barBase,
                    BeatPattern = beatPattern,
                    LoopCount = loops,
                    SequencePosition = sourceObject.SequencePosition,
                    Tempo = tempo
                };
                return metronomeSequenceModel as TOut;
            }
            else if (typeof(TIn) == typeof(ExportMetronomeMarkerModel) && typeof(TOut) == typeof(MetronomeMarkerModel))
            {
                ExportMetronomeMarkerModel sourceObject = source as ExportMetronomeMarkerModel;

                MetronomeMarkerModel metronomeMarkerModel = new MetronomeMarkerModel
                {
                    BarNumber = sourceObject.BarNumber,
                    Name = sourceObject.Name
                };
                return metronomeMarkerModel as TOut;
            }
            else if (typeof(TIn) == typeof(ExportMetronomeModel) && typeof(TOut) == typeof(MetronomeModel))
            {
                ExportMetronomeModel sourceObject = source as ExportMetronomeModel;

                // SequenceCount comes from the export's sequence list, while the new
                // MetronomeSequences list starts empty. The export's IsAudioTrack flag becomes
                // either the non-null string "audio" or null in AudioTrackFullPath.
                MetronomeModel metronomeModel = new MetronomeModel
                {
                    AudioTrackFullPath = sourceObject.IsAudioTrack ? "audio" : null,
                    Name = sourceObject.Name,
                    SequenceCount = sourceObject.MetronomeSequences.Count,
                    MetronomeMarkers = new List<MetronomeMarkerModel>(),
                    MetronomeSequences = new List<MetronomeSequenceModel>()
                };
                return metronomeModel as TOut;
            }
            else if (typeof(TIn) == typeof(ExportPlaylistModel) && typeof(TOut) == typeof(PlaylistModel))
            {
                ExportPlaylistModel sourceObject = source as ExportPlaylistModel;

                PlaylistModel playlistModel = new PlaylistModel
                {
                    Metronomes = new List<MetronomeModel>(),
                    Name = sourceObject.Name,
                    TrackCount = sourceObject.TrackCount
                };
                return playlistModel as TOut;
            }

            // This is reached for every type pair that none of the branches above handles. The
            // message names both types to help find the bad call.
            throw new ArgumentException("Wrong types selected for mapping: " + typeof(TIn).Name + " -> " + typeof(TOut).Name);
        }
    }
}
