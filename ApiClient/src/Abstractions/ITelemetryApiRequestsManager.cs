/*
 * Sends one in-app purchase event to the server; the response body is only a string.
 */
using ApiClient.DTO.Telemetry;
using Networking.HttpServices.Models;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface ITelemetryApiRequestsManager
	{
		Task<HttpResponse<string>> PostInAppPurchaseEvent(string authorizationToken, InAppPurchaseEventDTO inAppPurchaseEventDTO);
	}
}
