/*
 * Identifies one device camera by system id and panel, and displays as its localized panel name,
 * which may be null.
 */
namespace Shared.CameraControl.Models
{
    public class DeviceCameraModel
    {
        public string SystemId { get; set; }

        public string DevicePanelSymbol { get; set; }

        public string DevicePanelLocalized { get; set; }

        public override string ToString()
        {
            return DevicePanelLocalized;
        }
    }
}
