/*
 * Recording settings that pair camera parameters with the system camera id to use.
 */
using Shared.CameraControl.Models;

namespace Welrazo.Models
{
  public class RecordingSettingsModel
  {
    public CameraRecordingParamModel CameraParams { get; set; }
    public string SystemCameraId { get; set; }
  }
}
