/*
 * Export shape of one sequence, named Sequence in XML. It keeps SequencePosition for ordering but
 * carries no database ids.
 */
using System.Xml.Serialization;

namespace Welrazo.Models
{
  [XmlType("Sequence")]
  public class ExportMetronomeSequenceModel
  {
    public int Tempo { get; set; }
    public int MeterNumerator { get; set; }
    public int MeterDenominator { get; set; }
    public string BeatPattern { get; set; }
    public int SequencePosition { get; set; }
    public int LoopCount { get; set; }
  }
}
