/*
 * Lists the device's cameras and, for a chosen camera, the resolution and frame-rate pairs it can
 * record, for the shared camera layer. The assembly attribute registers the class with the
 * Xamarin.Forms DependencyService. GetCurrentDeviceCameras stores each camera's index as SystemId.
 * GetSelectedCameraRecordingParams parses that index back and runs GetParamsForCamera on a
 * background task. The localized camera names are read while the list is built, so they must be
 * set before calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Shared.CameraControl.Interfaces;
using Shared.CameraControl.Models;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.CameraControl.Droid.InterfaceImplementations.CameraRecordingParamsRetriever))]

namespace Shared.CameraControl.Droid.InterfaceImplementations
{
    public class CameraRecordingParamsRetriever : ICameraRecordingParamsRetriever, IDisposable
    {
        /// <summary>
        /// Works synchronously on the caller's thread and numbers back and front cameras
        /// separately. For example, indices 0 back, 1 front, 2 back give labels back #1, front #1,
        /// back #2.
        /// </summary>
        public Task<List<DeviceCameraModel>> GetCurrentDeviceCameras()
        {
            var deviceCameraParams = new List<DeviceCameraModel>();

            var numberOfCameras = Camera.NumberOfCameras;
            var backCameraCounter = 0;
            var frontCameraCounter = 0;
            for (int i = 0; i < numberOfCameras; i++)
            {
                var info = new Camera.CameraInfo(); 
                Camera.GetCameraInfo(i, info);
                // Any facing other than Back is counted and labelled as front.
                if (info.Facing == CameraFacing.Back)
                {
                    backCameraCounter++;
                }
                else
                {
                    frontCameraCounter++;
                }

                // SystemId is the camera index as a decimal string, because
                // GetSelectedCameraRecordingParams converts it back with Convert.ToInt32.
                deviceCameraParams.Add(new DeviceCameraModel
                {
                    SystemId = i.ToString(),
                    DevicePanelSymbol = info.Facing == CameraFacing.Back ? "BACK" : "FRONT",
                    DevicePanelLocalized = info.Facing == CameraFacing.Back ? $"{LocalizedBackCameraName} #{backCameraCounter}" : $"{LocalizedFrontCameraName} #{frontCameraCounter}"
                });
            }
            
            return Task.FromResult(deviceCameraParams);
        }

        /// <summary>
        /// Moves the profile queries or Camera.Open onto a task so the caller is not blocked. The
        /// awaited result is null whenever GetParamsForCamera caught an exception.
        /// </summary>
        public async Task<List<CameraRecordingParamModel>> GetSelectedCameraRecordingParams(DeviceCameraModel deviceCameraModel)
        {
            return await Task.Factory.StartNew(() =>
            {
                return GetParamsForCamera(Convert.ToInt32(deviceCameraModel.SystemId));
            });
        }

        /// <summary>
        /// Takes one of two paths depending on the API level. It returns a list that may be empty,
        /// or null if anything in the try block throws.
        /// </summary>
        private List<CameraRecordingParamModel> GetParamsForCamera(int cameraId)
        {
            var cameraRecordingParams = new List<CameraRecordingParamModel>();

            try
            {
                // Casts SdkInt to int so the check compares against the numeric API level.
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    //camcorder profiles are perfect in Android 5.0 - they are much simpler than Camera for this use case

                    //cameras recording in 4K
                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.HighSpeed2160p))
                    {
                        // Each supported profile adds two entries with the same height: a 16:9
                        // width and a 4:3 width, since 2880/2160 = 4/3. Frame rates are fixed in
                        // code (60 for high-speed profiles, 30 otherwise) and are not read from
                        // the profile.
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 3840,
                            Height = 2160
                        });
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 2880,
                            Height = 2160
                        });
                    }

                    // Entries are appended from the highest tier down, with the high-speed variant
                    // before the normal one in each tier.
                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.Q2160p))
                    {
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 3840,
                            Height = 2160
                        });
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 2880,
                            Height = 2160
                        });
                    }

                    //cameras recording in FullHD
                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.HighSpeed1080p))
                    {
                        // The 1080 tier follows the same pattern: 1920 is 16:9 and 1440 is 4:3.
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 1920,
                            Height = 1080
                        });
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 1440,
                            Height = 1080
                        });
                    }

                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.Q1080p))
                    {
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 1920,
                            Height = 1080
                        });
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 1440,
                            Height = 1080
                        });
                    }

                    //cameras recording in HD
                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.HighSpeed720p))
                    {
                        // The 720 tier follows the same pattern: 1280 is 16:9 and 960 is 4:3.
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 1280,
                            Height = 720
                        });
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 960,
                            Height = 720
                        });
                    }

                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.Q720p))
                    {
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 1280,
                            Height = 720
                        });
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 960,
                            Height = 720
                        });
                    }

                    //cameras recording in VGA
                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.HighSpeed480p))
                    {
                        // The 480 tier adds only 640x480, which is already 4:3, so there is no
                        // second width.
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 60,
                            Width = 640,
                            Height = 480
                        });
                    }

                    if (global::Android.Media.CamcorderProfile.HasProfile(cameraId, CamcorderQuality.Q480p))
                    {
                        cameraRecordingParams.Add(new CameraRecordingParamModel
                        {
                            FrameRate = 30,
                            Width = 640,
                            Height = 480
                        });
                    }
                }
                else
                {
                    //camera and camera parameters are used as less performance method in Android versions lower than 5.0
                    var camera = Camera.Open(cameraId);

                    // If Camera.Open or GetParameters throws, control goes to the catch and the
                    // method returns null.
                    var cameraParams = camera.GetParameters();

                    var availableFrameRates = cameraParams?.SupportedPreviewFrameRates;
                    var availableSizes = cameraParams?.SupportedVideoSizes;

                    // Releases the camera right after its parameter lists are read, before any
                    // entries are built.
                    camera.Release();

                    // If either list is null or empty, nothing is added and an empty list is
                    // returned rather than null. Otherwise every size is paired with every preview
                    // frame rate, grouped by size. For example, 3 sizes and 2 rates give 6
                    // entries.
                    if (availableSizes != null && availableSizes.Any() && availableFrameRates != null && availableFrameRates.Any())
                    {
                        foreach (var size in availableSizes)
                        {
                            foreach (var frameRate in availableFrameRates)
                            {
                                cameraRecordingParams.Add(new CameraRecordingParamModel
                                {
                                    FrameRate = System.Convert.ToInt32(frameRate),
                                    Height = size.Height,
                                    Width = size.Width
                                });
                            }                            
                        }
                    }                        
                }
            }
            catch (Exception)
            {
                // Any failure yields null instead of a partial list, so callers must treat null
                // separately from an empty list.
                return null;
            }

            return cameraRecordingParams;
        }

        /// <summary>
        /// Turns a frame duration in nanoseconds into whole frames per second, and the cast
        /// truncates. For example, 33,333,333 ns gives 30, but 16,666,667 ns gives 59.99999988,
        /// which truncates to 59. Zero or negative durations return 1 to avoid dividing by zero.
        /// </summary>
        private int CalculateFrameRate(long frameDuration)
        {
            if (frameDuration > 0)
            {
                return (int)((1 / (double)frameDuration) * 1000000000);
            }
            else
            {
                return 1;
            }
        }
		/// <summary>
		/// Read by GetCurrentDeviceCameras when it builds each label. If left null, the
		/// interpolation produces labels such as " #1".
		/// </summary>
		public string LocalizedFrontCameraName { get; set; }
		public string LocalizedBackCameraName { get; set; }

		/// <summary>
		/// Does nothing, because the only camera handle is opened and released inside
		/// GetParamsForCamera.
		/// </summary>
		public void Dispose()
		{
            /* no code needed here */
		}
	}
}
