/*
 * Declares storage of the cloud user's email and JWT token, which is set encrypted and read back
 * decrypted.
 */
namespace Welrazo.WelrazoCloud.Providers
{
    public interface IWelrazoCloudSettingsProvider
    {
        string WelrazoCloudLoggedUserEmail { get; set; }

        void SetEncryptedJwtUserToken(string encryptedJwtToken);

        string GetDecryptedJwtUserToken();
    }
}
