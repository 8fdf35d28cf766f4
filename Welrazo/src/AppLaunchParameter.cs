/*
 * Holds a launch scheme, encrypted bytes, extra text and a parameter type as plain settable
 * properties.
 */
using Welrazo.Enums;

namespace Welrazo
{
    public class AppLaunchParameter
    {
        public string LaunchScheme { get; set; }
        public byte[] EncryptedData { get; set; }
        public string AdditionalData { get; set; }
        public AppLaunchParameterType AppLaunchParameterType { get; set; }
    }
}
