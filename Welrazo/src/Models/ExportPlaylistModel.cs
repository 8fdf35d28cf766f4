/*
 * Export root for a playlist, with XML type WelrazoPlaylist. JSON writes Name as PlaylistName, and
 * the metronomes are nested inside.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Welrazo.Models
{
  [XmlType("WelrazoPlaylist")]
  public class ExportPlaylistModel
  {
    [JsonPropertyName("PlaylistName")]
    public string Name { get; set; }
    public int TrackCount { get; set; }
    public List<ExportMetronomeModel> Metronomes { get; set; }
  }
}
