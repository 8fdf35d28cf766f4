/*
 * Copies the six fields of a metronome sequence (beat pattern, loop count, meter, position and
 * tempo) from the cloud DTO into a new model; a null DTO throws ArgumentException.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class MetronomeSequenceDTOToMetronomeSequenceModelMappingExecutor : IMappingExecutor<MetronomeSequenceDTO, MetronomeSequenceModel>
    {
        public MetronomeSequenceModel Map(MetronomeSequenceDTO source)
        {
            if(source == null)
            {
                throw new ArgumentException("source");
            }

            return new MetronomeSequenceModel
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
