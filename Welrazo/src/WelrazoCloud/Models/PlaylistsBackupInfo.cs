/*
 * Playlist backup details: version, last modification time, and counts of playlists and
 * metronomes.
 */
using System;

namespace Welrazo.WelrazoCloud.Models
{
    public class PlaylistsBackupInfo
    {
        public int Version { get; set; }
        public DateTime? ModificationDate { get; set; }
        public int PlaylistsCount { get; set; }
        public int MetronomesCount { get; set; }
    }
}
