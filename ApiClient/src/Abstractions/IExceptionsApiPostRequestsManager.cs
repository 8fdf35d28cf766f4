using ApiClient.DTO.Exceptions;
using Networking.HttpServices.Models;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface IExceptionsApiPostRequestsManager
	{
		/// <summary>
		/// Log the runtime exception in the catalogue server.
		/// </summary>
		Task<HttpResponse<string>> ReportRuntimeException(string authorizationToken, RuntimeExceptionEntryDTO exceptionEntry);
	}
}
