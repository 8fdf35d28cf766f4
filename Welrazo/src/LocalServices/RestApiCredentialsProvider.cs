using ApiClient.DTO.Authentication;
using Welrazo.Cryptography;
using Welrazo.Helpers;
using Xamarin.Forms;

namespace Welrazo.LocalServices
{
    /// <summary>
    /// Builds the REST API credentials from the login and password that a subclass keeps
    /// AES-encrypted for each platform; they are decrypted only when asked for.
    /// </summary>
    public abstract class RestApiCredentialsProvider : IRestApiCredentialsProvider
    {
        #region Methods

        public abstract byte[] GetEncryptedAndroidLogin();

        public abstract byte[] GetEncryptedAndroidPassword();

        public abstract byte[] GetEncryptedIosLogin();

        public abstract byte[] GetEncryptedIosPassword();

        /// <summary>
        /// iOS gets its own pair; every other platform uses the Android one.
        /// </summary>
        public Credentials GetApiCredentials()
        {
            IAesManager aesManager = DependencyResolver.LocalGetAesManager();
            bool isIos = Device.RuntimePlatform == Device.iOS;

            return new Credentials(
                aesManager.Decrypt(isIos ? GetEncryptedIosLogin() : GetEncryptedAndroidLogin()),
                aesManager.Decrypt(isIos ? GetEncryptedIosPassword() : GetEncryptedAndroidPassword()));
        }
        #endregion
    }
}
