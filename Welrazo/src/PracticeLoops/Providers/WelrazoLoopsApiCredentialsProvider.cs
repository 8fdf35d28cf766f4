/*
 * Supplies fixed login and password byte arrays for Android and iOS to the
 * RestApiCredentialsProvider base. Logins are 32 bytes and passwords 48 bytes. Each array is held
 * in a static field shared by all instances, and each getter returns the matching field.
 */
using Welrazo.LocalServices;

namespace Welrazo.PracticeLoops.Providers
{
    public class WelrazoLoopsApiCredentialsProvider : RestApiCredentialsProvider
    {
        #region Fields

        private static readonly byte[] AndroidLogin = new byte[32];

        private static readonly byte[] AndroidPassword = new byte[48];

        private static readonly byte[] IosLogin = new byte[32];

        private static readonly byte[] IosPassword = new byte[48];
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
