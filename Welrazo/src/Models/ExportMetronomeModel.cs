/*
 * Export shape of one metronome with its sequences and markers. The XML type name is
 * WelrazoMetronome, and JSON writes Name as MetronomeName.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Welrazo.Models
{
  [XmlType("WelrazoMetronome")]
  public class ExportMetronomeModel
  {
    [JsonPropertyName("MetronomeName")]
    public string Name { get; set; }
    public bool IsAudioTrack { get; set; }
    public List<ExportMetronomeSequenceModel> MetronomeSequences { get; set; }
    public List<ExportMetronomeMarkerModel> MetronomeMarkers { get; set; }
  }
}
