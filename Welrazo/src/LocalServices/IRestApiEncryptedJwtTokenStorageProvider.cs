/*
 * Holds a JWT token string as a read-write property, and IRestAdsSettingsProvider extends this
 * contract.
 */
namespace Welrazo.LocalServices
{
    public interface IRestApiEncryptedJwtTokenStorageProvider
    {
        string JwtToken { get; set; }
    }
}
