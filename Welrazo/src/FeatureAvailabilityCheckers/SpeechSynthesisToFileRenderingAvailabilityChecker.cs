/*
 * Reports whether speech can be rendered to a file on the current platform: iOS passes only when
 * its major system version is at least 13, and every other platform passes.
 */
using Welrazo.Helpers;
using FormsHelper.Utils;
using Xamarin.Forms;

namespace Welrazo.FeatureAvailabilityCheckers
{
    public class SpeechSynthesisToFileRenderingAvailabilityChecker : IFeatureAvailabilityChecker
    {
        #region Fields

        private const int iOSMinimumRequiredVersionInt = 13;

        #endregion

        #region Methods

        public bool IsFeatureAvailable(object stateData = null)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var systemVersion = DependencyResolver.GetDeviceInfoRetriever().GetDeviceInformation().SystemVersion;

                return GetSystemMajorVersion(systemVersion) >= iOSMinimumRequiredVersionInt;
            }

            return true;
        }

        #endregion

        #region Private Methods

        private static int GetSystemMajorVersion(string systemVersion)
        {
            // The major version is the text before the first dot, so "13.4.1" yields 13 and "12"
            // yields 12; a first part that is not an integer yields 0, which fails the iOS check.
            var systemVersionParts = systemVersion.Split('.');

            if (systemVersionParts.Length == 0)
            {
                return 0; 
            }

            if (!int.TryParse(systemVersionParts[0], out var systemMajorVersion))
            {
                return 0; 
            }

            return systemMajorVersion;
        }
        #endregion
    }
}
