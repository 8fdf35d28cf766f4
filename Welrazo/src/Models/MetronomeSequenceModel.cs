/*
 * Stored sequence of a metronome, holding tempo, meter, beat pattern and loop count.
 * SequencePosition orders it within its metronome.
 */
namespace Welrazo.Models
{
  public class MetronomeSequenceModel
  {
    public int Id { get; set; }
    public int Tempo { get; set; }
    public int MetronomeId { get; set; }
    public int MeterNumerator { get; set; }
    public int MeterDenominator { get; set; }
    public string BeatPattern { get; set; }
    public int SequencePosition { get; set; }
    public int LoopCount { get; set; }
  }
}
