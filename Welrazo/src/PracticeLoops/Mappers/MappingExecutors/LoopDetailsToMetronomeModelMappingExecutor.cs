/*
 * Converts a LoopDetails object into a MetronomeModel by copying its name, its metronome sequences
 * and markers, and its audio track settings into new model objects. Missing parts of the source
 * become empty lists or an unset settings property rather than errors. Callers therefore receive
 * null only when the source itself is null.
 */
using System;
using System.Collections.Generic;
using Welrazo.Mappers;
using Welrazo.Models;
using Welrazo.PracticeLoops.Models;
using System.Linq;
using Welrazo.PracticeLoops.Models.MetronomeSequences;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
	/// <summary>
	/// Maps <see cref="LoopDetails"/> to <see cref="MetronomeModel"/>
	/// </summary>
	public class LoopDetailsToMetronomeModelMappingExecutor : IMappingExecutor<LoopDetails, MetronomeModel>
	{
		/// <summary>
		/// Default mapping implementation from <see cref="LoopDetails"/> to <see cref="MetronomeModel"/>
		/// </summary>
		/// <param name="source">Source object to map from</param>
		/// <returns>Mapped object</returns>
		public MetronomeModel Map(LoopDetails source)
		{
			if (source == null)
			{
				return null;
			}

			// Both lists start empty, so the result never holds null collections. SequenceCount
			// falls back to 0 when the configuration or its sequences are missing, and otherwise
			// equals the number of sequence models added below.
			var result = new MetronomeModel()
			{
				Name = source.Name,
				SequenceCount = source.MetronomeConfiguration?.MetronomeSequences?.Count ?? 0,
				MetronomeSequences = new System.Collections.Generic.List<MetronomeSequenceModel>(),
				MetronomeMarkers = new System.Collections.Generic.List<MetronomeMarkerModel>()
			};

			// Mapping metronome sequences
			if (source.MetronomeConfiguration != null && source.MetronomeConfiguration.MetronomeSequences != null)
			{
				// Sequences are copied in the source's enumeration order, and SequencePosition is
				// carried over as stored rather than recomputed from that order.
				foreach (var metronomeSequence in source.MetronomeConfiguration.MetronomeSequences)
				{
					var metronomeSequenceModel = new MetronomeSequenceModel()
					{
						BeatPattern = metronomeSequence.BeatPattern,
						LoopCount = metronomeSequence.LoopCount,
						MeterDenominator = metronomeSequence.MeterDenominator,
						MeterNumerator = metronomeSequence.MeterNumerator,
						SequencePosition = metronomeSequence.SequencePosition,
						Tempo = metronomeSequence.Tempo
					};

					result.MetronomeSequences.Add(metronomeSequenceModel);
				}
			}
			// Mapping metronome markers
			if (source.MetronomeConfiguration != null && source.MetronomeConfiguration.MetronomeMarkers != null)
			{
				// Markers are mapped independently of sequences, so a configuration with markers
				// but no sequences still yields its markers.
				foreach (var metronomeMarker in source.MetronomeConfiguration.MetronomeMarkers)
				{
					var metronomeMarkerModel = new MetronomeMarkerModel()
					{
						Name = metronomeMarker.Name,
						BarNumber = metronomeMarker.BarNumber
					};

					result.MetronomeMarkers.Add(metronomeMarkerModel);
				}
			}

			// Mapping AudioTrckMetronomeSettings
			if (source.AudioTrackMetronomeSettings != null)
			{
				var audioTrackMetronomeSettingsModel = new AudioTrackMetronomeSettingsModel()
				{
					CountInBars = source.AudioTrackMetronomeSettings.CountInBars,
					AudioTrackFramesOffset = source.AudioTrackMetronomeSettings.AudioTrackFramesOffset,
					AudioTrackVolume = source.AudioTrackMetronomeSettings.AudioTrackVolume,
					MetronomeVolume = source.AudioTrackMetronomeSettings.MetronomeVolume,
					IsLooped = source.AudioTrackMetronomeSettings.IsLooped,
					// Balance is not stored anywhere. These values are safe defaults
					AudioTrackBalance = 0,
					MetronomeSoundBalance = 0,
					IsUsingCustomMetronomeBalance = false,
					IsUsingCustomMetronomeVolume = true
				};

				result.AudioTrackMetronomeSettings = audioTrackMetronomeSettingsModel;
			}
			// When the source had no audio track settings, AudioTrackMetronomeSettings keeps
			// whatever value the MetronomeModel constructor gives it.
			return result;
		}
	}
}
