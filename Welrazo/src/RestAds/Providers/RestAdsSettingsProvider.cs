using System;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;
using Welrazo.Cryptography;
using Welrazo.Helpers;

namespace Welrazo.RestAds.Providers
{
    /// <summary>
    /// Keeps the Welrazo REST API JWT in application settings, AES-encrypted and Base64-encoded,
    /// and the id this installation reports under, made once on first use.
    /// </summary>
    public class RestAdsSettingsProvider : IRestAdsSettingsProvider
    {
        #region Fields
        private const string TokenKey = "RestAdsJwtToken";
        private const string ApiClientIdKey = "RestAdsApiClientId";

        private readonly IApplicationSettings _settings;
        private readonly IAesManager _aesManager;
        #endregion

        #region Properties
        public string JwtToken
        {
            get
            {
                // The constructor seeds an empty string, which decrypts to an empty token.
                byte[] encryptedToken = Convert.FromBase64String(_settings.GetValue<string>(TokenKey));

                return _aesManager.Decrypt(encryptedToken);
            }
            set
            {
                string encryptedToken = Convert.ToBase64String(_aesManager.Encrypt(value), Base64FormattingOptions.None);
                _settings.AddOrUpdateValue(TokenKey, encryptedToken);
            }
        }

        public Guid ApiClientId => Guid.Parse(_settings.GetValue<string>(ApiClientIdKey));
        #endregion

        #region Constructor
        public RestAdsSettingsProvider()
        {
            _settings = DependencyResolver.GetApplicationSettings();
            _aesManager = DependencyResolver.LocalGetAesManager();

            InitializeRestAdsSettingsDefaultValues();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Seeds only missing keys, so the token and the client id survive new instances.
        /// </summary>
        private void InitializeRestAdsSettingsDefaultValues()
        {
            if (!_settings.Contains(TokenKey))
            {
                _settings.AddOrUpdateValue(TokenKey, string.Empty);
            }

            if (!_settings.Contains(ApiClientIdKey))
            {
                _settings.AddOrUpdateValue(ApiClientIdKey, Guid.NewGuid().ToString());
            }
        }
        #endregion
    }
}
