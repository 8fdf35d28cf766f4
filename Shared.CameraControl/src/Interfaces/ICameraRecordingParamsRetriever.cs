/*
 * Disposable contract for listing the device's cameras and then the recording modes a chosen
 * camera supports, with settable localized names for front and back cameras.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Shared.CameraControl.Models;

namespace Shared.CameraControl.Interfaces
{
    public interface ICameraRecordingParamsRetriever: IDisposable
    {
        string LocalizedFrontCameraName { get; set; }

        string LocalizedBackCameraName { get; set; }

        Task<List<DeviceCameraModel>> GetCurrentDeviceCameras();

        Task<List<CameraRecordingParamModel>> GetSelectedCameraRecordingParams(DeviceCameraModel deviceCameraModel);
    }
}
