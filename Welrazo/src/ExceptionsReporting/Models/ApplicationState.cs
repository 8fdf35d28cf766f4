using System;

namespace Welrazo.ExceptionsReporting.Models
{
    /// <summary>
    /// A snapshot of the app taken when an exception is logged; it is stored in the report as a
    /// JSON string.
    /// </summary>
    public class ApplicationState
    {
        public string DetailsPage { get; set; }

        public string DetailsViewModel { get; set; }

        public bool IsOfflineModeEnabled { get; set; }

        public string AppCulture { get; set; }

        public DateTime DeviceApplicationFirstLaunchDate { get; set; }

        public double SessionLengthTotalSeconds { get; set; }
    }
}
