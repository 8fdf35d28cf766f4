/*
 * Declares the ad POST calls: ordering an ad display request, which returns an ad configuration id
 * with its version, and reporting displays and clicks, whose responses carry only a string.
 */
using ApiClient.DTO.AdsConfiguration;
using ApiClient.DTO.AdsReporting;
using Networking.HttpServices.Models;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
    public interface IAdsApiPostRequestsManager
    {
        Task<HttpResponse<AdDisplayRequestDTO>> OrderAdDisplayRequest(string authorizationToken, AdDisplayRequestOrderDTO adDisplayRequestOrder);

        Task<HttpResponse<string>> ReportAdDisplay(string authorizationToken, AdDisplayDTO displayReport);

        Task<HttpResponse<string>> ReportAdClick(string authorizationToken, AdClickDTO adClickReport);
    }
}
