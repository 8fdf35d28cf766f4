/*
 * Builds a device description from Android build properties. Each text field starts as "Unknown",
 * so a failure while reading leaves any field not yet set at that placeholder.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.DeviceInfo.DeviceInfoRetriever))]

namespace Shared.PlatformComponents.Droid.DeviceInfo
{
    public class DeviceInfoRetriever : Shared.PlatformComponents.DeviceInfo.Interfaces.IDeviceInfoRetriever
    {
        #region Constants
        //===============
        private const string Unknown = "Unknown";
        //===============
        #endregion
        //===============
        public Shared.PlatformComponents.DeviceInfo.Models.DeviceInformation GetDeviceInformation()
        {
            Shared.PlatformComponents.DeviceInfo.Models.DeviceInformation returnValue =
                new Shared.PlatformComponents.DeviceInfo.Models.DeviceInformation()
                {
                    Manufacturer = Unknown,
                    Model = Unknown,
                    SystemVersion = Unknown
                };
            try
            {
                returnValue.Manufacturer = Android.OS.Build.Manufacturer;
                returnValue.Model = Android.OS.Build.Model;
                returnValue.SystemVersion = Android.OS.Build.VERSION.Release;
                // SdkInt is an enum of version codes, and converting it gives the numeric API
                // level.
                returnValue.SystemVersionReleaseNumber = Convert.ToInt32(Android.OS.Build.VERSION.SdkInt);
            }
            catch (System.Exception)
            {
                // Fields assigned before the failure keep their values, and the rest stay as
                // initialised.
                return returnValue;
            }
            return returnValue;
        }
        //===============
    }
}
