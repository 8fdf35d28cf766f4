/*
 * Settable pair of an integer version number and a version name.
 */
namespace Shared.PlatformComponents.VersionRetriever.Models
{
    public class VersionInformation
    {
        public int VersionNumber { get; set; }

        public string VersionName { get; set; }
    }
}
