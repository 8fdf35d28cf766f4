/*
 * Settable strings describing the device, carried inside a runtime exception entry.
 */
namespace ApiClient.DTO.Exceptions
{
    public class DeviceInfoDTO : DTOBase
    {
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string SystemVersion { get; set; }
    }
}
