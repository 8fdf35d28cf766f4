using Welrazo.Helpers;
using FormsHelper.Utils;
using Xamarin.Forms;

namespace Welrazo.FeatureAvailabilityCheckers
{
    /// <summary>
    /// https://developer.android.com/reference/android/media/AudioRecord#setPreferredDevice(android.media.AudioDeviceInfo)
    /// Only Android seems to support recording audio from a specified input device.
    /// The Android documentation called setPreferredDevice(AudioDeviceInfo deviceInfo) since API 23
    /// but the device probed was unable to respond to this call so the minimum API is set to 28.
    /// </summary>
    public class MicrophoneSelectionAvailabilityChecker : IFeatureAvailabilityChecker
    {
        #region Fields

        /// <summary>
        /// Android API level for the preferred input device, counted as a version number and
        /// compared against SystemVersionReleaseNumber.
        /// </summary>
        private const int AndroidSetPreferredDeviceApiRequirement = 28;

        #endregion

        #region Methods

        public bool IsFeatureAvailable(object stateData = null)
        {
            // The platform check comes first, so the device info lookup only runs on Android.
            return Device.RuntimePlatform == Device.Android
                && DependencyResolver.GetDeviceInfoRetriever().GetDeviceInformation().SystemVersionReleaseNumber >= AndroidSetPreferredDeviceApiRequirement;
        }

        #endregion
    }
}
