/*
 * Holds one metronome's name, audio track path, playlist position, and its sequence and marker
 * lists as a plain record for XML serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welrazo.Models
{
    [XmlType("Metronome")]
    public class ExportMetronomeForCloudModel
    {
        public string Name { get; set; }

        public string AudioTrackFullPath { get; set; }

        public int SequenceCount { get; set; }

        public int PositionOnPlaylist { get; set; }

        public List<ExportMetronomeSequenceModel> MetronomeSequences { get; set; }

        public List<ExportMetronomeMarkerModel> MetronomeMarkers { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances when
        /// reading XML back in.
        /// </summary>
        public ExportMetronomeForCloudModel()
        {
        }
    }
}
