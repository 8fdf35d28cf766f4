/*
 * Returns a Credentials object from the API client's authentication DTOs.
 */
using ApiClient.DTO.Authentication;

namespace Welrazo.LocalServices
{
    public interface IRestApiCredentialsProvider
    {
        Credentials GetApiCredentials();
    }
}
