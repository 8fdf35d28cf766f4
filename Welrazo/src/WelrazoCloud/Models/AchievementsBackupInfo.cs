/*
 * Achievements backup state: last modification time and points synchronized with the cloud.
 */
using System;

namespace Welrazo.WelrazoCloud.Models
{
    public class AchievementsBackupInfo
    {
        public DateTime? ModificationDate { get; set; }
        public int SynchronizedWelrazoPoints { get; set; }
    }
}
