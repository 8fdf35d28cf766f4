/*
 * Exchanges a login and password for an AuthorizationToken pairing a user id with a token string.
 */
using ApiClient.DTO.Authentication;
using Networking.HttpServices.Models;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface IClientAuthenticator
	{
		Task<HttpResponse<AuthorizationToken>> GetAuthorizationToken(Credentials credentials);
	}
}
