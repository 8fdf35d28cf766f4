/*
 * Abstracts where the credentials for API authentication come from.
 */
using ApiClient.DTO.Authentication;

namespace Welrazo.RestAds.Providers
{
	public interface ICredentialsProvider
	{
		Credentials GetApiCredentials();
    }
}
