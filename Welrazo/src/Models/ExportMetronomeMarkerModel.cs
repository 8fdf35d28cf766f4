/*
 * Export shape of a marker; XML names the type Marker, and JSON writes Name as MarkerName.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Welrazo.Models
{
  [XmlType("Marker")]
  public class ExportMetronomeMarkerModel
  {
    public int BarNumber { get; set; }

    [JsonPropertyName("MarkerName")]
    public string Name { get; set; }
  }
}
