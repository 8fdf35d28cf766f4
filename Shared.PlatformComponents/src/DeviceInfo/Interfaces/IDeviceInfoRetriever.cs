/*
 * Declares a single call that returns a DeviceInformation snapshot of the device.
 */
using Shared.PlatformComponents.DeviceInfo.Models;

namespace Shared.PlatformComponents.DeviceInfo.Interfaces
{
    public interface IDeviceInfoRetriever
    {
        DeviceInformation GetDeviceInformation();
    }
}
