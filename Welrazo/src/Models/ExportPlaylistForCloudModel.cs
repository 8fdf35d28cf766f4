/*
 * Groups a playlist's name, track count and metronome list for XML export; each list item carries
 * the Metronome XML type name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welrazo.Models
{
    [XmlType("WelrazoPlaylist")]
    public class ExportPlaylistForCloudModel
    {
        public string Name { get; set; }

        public int TrackCount { get; set; }

        public List<ExportMetronomeForCloudModel> Metronomes { get; set; }

        public ExportPlaylistForCloudModel()
        {
        }
    }
}
