/*
 * Turns a loop's details DTO from the API client into the LoopDetails model used by the app.
 * Scalar fields are copied directly, the length in seconds becomes a TimeSpan, and nested parts
 * are rebuilt as new model objects. The metronome configuration is always created, with empty
 * lists when the source has none. Audio track settings, descriptions and preview length are set
 * only when present and otherwise stay null.
 */
using ApiClient.DTO.WelrazoLoops.Metadata;
using ApiClient.DTO.WelrazoLoops.Metadata.MetronomeSequences;
using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.Models.AudioTrackMetronomeSettings;
using Welrazo.PracticeLoops.Models.MetronomeSequences;
using System;
using System.Collections.Generic;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
    public class LoopDetailsDTOToLoopDetailsMappingExecutor: IMappingExecutor<LoopDetailsDTO, LoopDetails>
    {
        public LoopDetails Map(LoopDetailsDTO source)
        {
            // Rejects a null source with ArgumentException before any field is read.
            if (source == null)
            {
                throw new ArgumentException(nameof(source));
            }

            // The initializer covers the fields that need no null checks, and the nested objects
            // follow in separate regions. CalculatedLengthSeconds becomes a TimeSpan, so 90 gives
            // 00:01:30.
            var loopDetails = new LoopDetails
            {
                Id = source.Id,
                CreationDate = source.CreationDate, 
                ShareId = source.ShareId,
                Name = source.Name,
                PriceTier = source.PriceTier,
                CalculatedLength = TimeSpan.FromSeconds(source.CalculatedLengthSeconds),
                LoopVendorDisplayName = source.LoopVendorDisplayName,
                TagIds = source.TagIds,
                BinaryFileIds = source.BinaryFileIds
            };

            #region MetronomeConfiguration
            //Note: Metronome configuration will necessarily not be null.
            loopDetails.MetronomeConfiguration = new PracticeLoopsMetronome
            {
                MetronomeSequences = new List<PracticeLoopsMetronomeSequence>(),
                MetronomeMarkers = new List<PracticeLoopsMetronomeMarker>()
            };

            // The empty lists created above remain even when the source has no configuration, so
            // consumers can iterate MetronomeSequences and MetronomeMarkers without null checks.
            if (source.MetronomeConfiguration != null)
            {
                if (source.MetronomeConfiguration.MetronomeSequences != null)
                {
                    // Sequences are appended in source order, and SequencePosition is copied as
                    // given rather than recomputed or sorted.
                    foreach (MetronomeSequenceDTO metronomeSequenceDTO in source.MetronomeConfiguration.MetronomeSequences)
                    {
                        var sequence = new PracticeLoopsMetronomeSequence
                        {
                            BeatPattern = metronomeSequenceDTO.BeatPattern,
                            LoopCount = metronomeSequenceDTO.LoopCount,
                            MeterDenominator = metronomeSequenceDTO.MeterDenominator,
                            MeterNumerator = metronomeSequenceDTO.MeterNumerator,
                            SequencePosition = metronomeSequenceDTO.SequencePosition,
                            Tempo = metronomeSequenceDTO.Tempo
                        };

                        loopDetails.MetronomeConfiguration.MetronomeSequences.Add(sequence);
                    }
                }

                if (source.MetronomeConfiguration.MetronomeMarkers != null)
                {
                    // Markers are likewise appended in source order with their bar numbers
                    // unchanged.
                    foreach (MetronomeMarkerDTO metronomeMarkerDTO in source.MetronomeConfiguration.MetronomeMarkers)
                    {
                        var metronomeMarker = new PracticeLoopsMetronomeMarker
                        {
                            Name = metronomeMarkerDTO.Name,
                            BarNumber = metronomeMarkerDTO.BarNumber
                        };
                        loopDetails.MetronomeConfiguration.MetronomeMarkers.Add(metronomeMarker);
                    }
                }
            }
            #endregion
            
            #region AudioTrackMetronomeSettings

            // When the source has no audio track settings, the property is left null and no
            // defaults are filled in.
            if (source.AudioTrackMetronomeSettings != null)
            {
                var practiceLoopsAudioTrackMetronomeSettings = new PracticeLoopsAudioTrackMetronomeSettings
                {
                    CountInBars = source.AudioTrackMetronomeSettings.CountInBars,
                    AudioTrackFramesOffset = source.AudioTrackMetronomeSettings.AudioTrackFramesOffset,
                    AudioTrackVolume = source.AudioTrackMetronomeSettings.AudioTrackVolume,
                    MetronomeVolume = source.AudioTrackMetronomeSettings.MetronomeVolume,
                    IsLooped = source.AudioTrackMetronomeSettings.IsLooped
                };

                loopDetails.AudioTrackMetronomeSettings = practiceLoopsAudioTrackMetronomeSettings;
            }
            #endregion

            #region Descriptions

            // All eight language texts are copied as they are, so a null text in the DTO stays
            // null here and is not replaced by English at this point.
            if (source.Descriptions != null)
            {
                var loopDescriptions = new LoopDescriptions
                {
                    EnglishDescription = source.Descriptions.EnglishDescription,
                    FrenchDescription = source.Descriptions.FrenchDescription,
                    GermanDescription = source.Descriptions.GermanDescription,
                    ItalianDescription = source.Descriptions.ItalianDescription,
                    PolishDescription = source.Descriptions.PolishDescription,
                    PortugueseDescription = source.Descriptions.PortugueseDescription,
                    RussianDescription = source.Descriptions.RussianDescription,
                    SpanishDescription = source.Descriptions.SpanishDescription
                };

                loopDetails.Descriptions = loopDescriptions;
            }

            #endregion

            #region PreviewLength

            // PreviewLength stays null when the source has none; otherwise the bar and byte counts
            // are copied unchanged.
            if (source.PreviewLength != null)
            {
                var previewLength = new LoopPreviewLength
                {
                    MetronomeBarsCount = source.PreviewLength.MetronomeBarsCount,
                    BinaryBytesCount = source.PreviewLength.BinaryBytesCount
                };

                loopDetails.PreviewLength = previewLength;
            }

            #endregion
            
            return loopDetails;
        }
    }
}
