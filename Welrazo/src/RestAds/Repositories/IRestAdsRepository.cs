/*
 * Synchronous local store of ad configurations, read by Guid and written by insert-or-update.
 */
using Welrazo.RestAds.Models;
using System;

namespace Welrazo.RestAds.Repositories
{
    public interface IRestAdsRepository
    {
        AdConfiguration SelectAdConfiguration(Guid adConfigurationId);

        void InsertOrUpdateAdConfiguration(AdConfiguration adConfiguration);
    }
}
