/*
 * Practice chart backup details, holding only the last modification time.
 */
using System;

namespace Welrazo.WelrazoCloud.Models
{
    public class PracticeChartsBackupInfo
    {
        public DateTime? ModificationDate { get; set; }
    }
}
