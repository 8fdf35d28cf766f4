/*
 * Supplies the encrypted login and password bytes that
 * RestApiCredentialsProvider.GetApiCredentials decrypts, with one pair for iOS and one for every
 * other platform. Each getter returns its static array itself, so any change a caller makes to the
 * returned array affects all later calls.
 */
namespace Welrazo.LocalServices
{
    /// <summary>
    /// Hands out fixed encrypted login and password byte arrays per platform for the Welrazo REST
    /// API (ads and exception reports).
    /// </summary>
    public class WelrazoRestApiCredentialsProvider : RestApiCredentialsProvider
    {
        #region Fields

        /// <summary>
        /// The login arrays hold 16 bytes and the password arrays 32. The base class passes them to
        /// the AES manager unchanged.
        /// </summary>
        private static readonly byte[] AndroidLogin =
        {
            0xB6, 0xEC, 0x2B, 0x1F, 0x7C, 0xAF, 0x15, 0x5E, 0x13, 0x4E, 0xD2, 0x47, 0xE9, 0x1F, 0x5C, 0x5F
        };

        private static readonly byte[] AndroidPassword =
        {
            0xC1, 0x4D, 0xB9, 0x76, 0x0D, 0xDE, 0xFD, 0x8C, 0x12, 0x0F, 0xFB, 0x51, 0xE5, 0x03, 0xAB, 0x47,
            0x15, 0x6F, 0x69, 0x06, 0x83, 0x47, 0x25, 0x68, 0xEB, 0x59, 0x66, 0x02, 0x8E, 0x4A, 0x4C, 0x40
        };

        private static readonly byte[] IosLogin =
        {
            0x60, 0x31, 0x7D, 0x01, 0x95, 0xB4, 0xA8, 0x79, 0xC1, 0xD6, 0x81, 0xFC, 0x3C, 0x9E, 0x22, 0x11
        };

        private static readonly byte[] IosPassword =
        {
            0xF2, 0xFA, 0xA0, 0xB3, 0xE1, 0x83, 0x91, 0xE1, 0x6F, 0x37, 0x83, 0x84, 0xF9, 0x3D, 0xD0, 0x8C,
            0xD8, 0x86, 0x23, 0x4E, 0x8A, 0x4E, 0xB7, 0xE1, 0x4F, 0x5E, 0x7B, 0x81, 0xAB, 0xBE, 0xE7, 0x90
        };
        #endregion Fields

        #region Methods

        public override byte[] GetEncryptedAndroidLogin()
        {
            return AndroidLogin;
        }

        public override byte[] GetEncryptedAndroidPassword()
        {
            return AndroidPassword;
        }

        /// <summary>
        /// The base class calls this only when Device.RuntimePlatform is iOS.
        /// </summary>
        public override byte[] GetEncryptedIosLogin()
        {
            return IosLogin;
        }

        public override byte[] GetEncryptedIosPassword()
        {
            return IosPassword;
        }
        #endregion
    }
}
