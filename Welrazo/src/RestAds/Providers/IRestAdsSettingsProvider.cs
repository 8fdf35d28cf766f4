/*
 * Adds an API client Guid to the JWT token storage contract that it inherits.
 */
using System;
using Welrazo.LocalServices;

namespace Welrazo.RestAds.Providers
{
    public interface IRestAdsSettingsProvider : IRestApiEncryptedJwtTokenStorageProvider
    {
        Guid ApiClientId { get; }
    }
}
