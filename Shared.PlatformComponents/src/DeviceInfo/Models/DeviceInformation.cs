/*
 * Plain mutable holder for device manufacturer, model, system version text and an integer release
 * number.
 */
namespace Shared.PlatformComponents.DeviceInfo.Models
{
    public class DeviceInformation
    {
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string SystemVersion { get; set; }

        public int SystemVersionReleaseNumber { get; set; }
    }
}
