/*
 * Mutable sequence used by the engine, holding meter, tempo, beat pattern and loop count. The
 * configurator builds it from stored sequence models, and it keeps no id or position.
 */
namespace Welrazo.MetronomeAudioTrack.Models
{
  public class AudioTrackMetronomeSequence
  {
    public int MeterNumerator { get; set; }
    public int MeterDenominator { get; set; }
    public int Tempo { get; set; }
    public string BeatPattern { get; set; }
    public int LoopCount { get; set; }

    public AudioTrackMetronomeSequence(int meterNumerator, int meterDenominator, int tempo, string beatPattern, int loopCount)
    {
      MeterNumerator = meterNumerator;
      MeterDenominator = meterDenominator;
      Tempo = tempo;
      BeatPattern = beatPattern;
      LoopCount = loopCount;
    }
  }
}
