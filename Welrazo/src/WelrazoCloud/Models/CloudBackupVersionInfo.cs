/*
 * Server backup version details; the cloud manager fills all four fields from one version-info
 * response.
 */
using System;

namespace Welrazo.WelrazoCloud.Models
{
    public class CloudBackupVersionInfo
    {
        public int Version { get; set; }
        public DateTime? CreationDate { get; set; }
        public int PlaylistsCount { get; set; }
        public int MetronomesCount { get; set; }
    }
}
