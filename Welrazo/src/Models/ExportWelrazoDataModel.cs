/*
 * Top-level export record holding the list of playlists, under the XML type name WelrazoData.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welrazo.Models
{
    [XmlType("WelrazoData")]
    public class ExportWelrazoDataModel
    {
        public List<ExportPlaylistForCloudModel> Playlists { get; set; }

        public ExportWelrazoDataModel()
        {
        }
    }
}
