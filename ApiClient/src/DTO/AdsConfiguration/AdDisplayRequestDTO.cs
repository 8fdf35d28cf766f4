using System;

namespace ApiClient.DTO.AdsConfiguration
{
    /// <summary>
    /// Names the ad to show. Version is compared with the cached copy to decide whether to call
    /// GetAdConfiguration.
    /// </summary>
    public class AdDisplayRequestDTO : DTOBase
    {
        public Guid AdConfigurationId { get; set; }

        /// <summary>
        /// To determine if the client already has a cached version of the ad configuration.
        /// </summary>
        public int Version { get; set; }
    }
}
