/*
 * Operations on rest ads: requesting the next ad, fetching a remote configuration by ID, reading a
 * local copy by ID and version, storing a configuration locally, rendering it into a RestAdView,
 * and reporting displays and clicks by configuration ID.
 */
using System;
using System.Threading.Tasks;
using ApiClient.DTO.AdsConfiguration;
using Welrazo.RestAds.Models;
using Welrazo.RestAds.Views;

namespace Welrazo.RestAds.Management
{
    public interface IRestAdsManager
    {
        Task<AdDisplayRequestDTO> RequestNextAd();
        Task<AdConfigurationDTO> GetRestAdConfiguration(Guid adConfigurationId);
        AdConfiguration GetLocalAdConfiguration(Guid adConfigurationId, int version);
        /// <summary>
        /// Stores the DTO form, whereas the local read returns the AdConfiguration model type.
        /// </summary>
        Task InsertOrUpdateLocalAdConfiguration(AdConfigurationDTO adConfiguration);
        Task<RestAdView> RenderAdView(AdConfiguration adConfiguration);
        Task ReportAdDisplay(Guid adConfigurationId);
        Task ReportAdClick(Guid adConfigurationId);
    }
}
