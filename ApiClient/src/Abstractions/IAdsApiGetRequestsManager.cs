/*
 * Fetches one ad configuration by its Guid; the caller passes the authorization token as a plain
 * string on every call.
 */
using ApiClient.DTO.AdsConfiguration;
using Networking.HttpServices.Models;
using System;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface IAdsApiGetRequestsManager
	{
		Task<HttpResponse<AdConfigurationDTO>> GetAdConfiguration(string authorizationToken, Guid adConfigurationId);
	}
}
