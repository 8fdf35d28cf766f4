/*
 * Copies the six fields of a metronome sequence (beat pattern, loop count, meter, position and
 * tempo) from the model into a new cloud DTO; a null model throws ArgumentException.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class MetronomeSequenceModelToMetronomeSequenceDTOMappingExecutor : IMappingExecutor<MetronomeSequenceModel, MetronomeSequenceDTO>
    {
        public MetronomeSequenceDTO Map(MetronomeSequenceModel source)
        {
            if(source == null)
            {
                throw new ArgumentException("source");
            }

            return new MetronomeSequenceDTO
            {
                BeatPattern = source.BeatPattern,
                LoopCount = source.LoopCount,
                MeterDenominator = source.MeterDenominator,
                MeterNumerator = source.MeterNumerator,
                SequencePosition = source.SequencePosition,
                Tempo = source.Tempo
            };
        }
    }
}
