/*
 * Keeps the logged-in cloud user's email and an encrypted JWT in application settings and returns
 * the token decrypted. The constructor resolves the settings store and AES manager, then seeds
 * both keys when they are missing. The token is stored exactly as given and is decrypted only when
 * read. Reading Base64-decodes the stored text and decrypts it. On any exception it logs and
 * returns an empty string, so request code always receives a string.
 */
using Welrazo.Cryptography;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using System;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;

#nullable enable

namespace Welrazo.WelrazoCloud.Providers
{
    public class WelrazoCloudSettingsProvider : IWelrazoCloudSettingsProvider
    {
        #region Fields

        private IApplicationSettings _settings;
        private IAesManager _aesManager;
        private const string WelrazoCloudJwtUserTokenSettingsKeyName = "WelrazoCloudJwtUserToken";

        #endregion

        #region IWelrazoCloudSettingsProviderMembers

        /// <summary>
        /// An empty or null email is read by the cloud manager as logged out.
        /// </summary>
        public string? WelrazoCloudLoggedUserEmail
        {
            get => this._settings.GetValue<string?>("WelrazoCloudLoggedUserEmail");
            set => this._settings.AddOrUpdateValue<string?>("WelrazoCloudLoggedUserEmail", value);
        }

        #endregion

        public WelrazoCloudSettingsProvider()
        {
            this._settings = DependencyResolver.GetApplicationSettings();
            this._aesManager = DependencyResolver.LocalGetAesManager();
            // Seeding has to run after _settings is assigned, because it reads that field.
            InitializeRestAdsSettingsDefaultValues();
        }

        /// <summary>
        /// Each key is added only if absent, so values already stored survive every construction.
        /// </summary>
        private void InitializeRestAdsSettingsDefaultValues()
        {
            if (!this._settings.Contains(WelrazoCloudJwtUserTokenSettingsKeyName))
            {
                this._settings.AddOrUpdateValue<string?>(WelrazoCloudJwtUserTokenSettingsKeyName, string.Empty);
            }
            if (!this._settings.Contains("WelrazoCloudLoggedUserEmail"))
            {
                this._settings.AddOrUpdateValue<string?>("WelrazoCloudLoggedUserEmail", string.Empty);
            }
        }

        #region IWelrazoCloudSettingsProviderMethods

        /// <summary>
        /// Stored as given, without encrypting; the cloud manager passes null on logout.
        /// </summary>
        public void SetEncryptedJwtUserToken(string? encryptedJwtToken)
        {
            this._settings.AddOrUpdateValue(WelrazoCloudJwtUserTokenSettingsKeyName, encryptedJwtToken);
        }

        public string GetDecryptedJwtUserToken()
        {
            try
            {
                // The stored text must be Base64; a null or non-Base64 value throws here and falls
                // to the catch.
                var encryptedBytes = Convert.FromBase64String(this._settings.GetValue<string>(WelrazoCloudJwtUserTokenSettingsKeyName));
                return this._aesManager.Decrypt(encryptedBytes);
            }
            catch (Exception ex)
            {
                // The logging task is not awaited, so the empty string is returned at once.
                ex.LogException("WelrazoCloudTokenDecoding").ConfigureAwait(false);
                return string.Empty;
            }
        }

        #endregion
    }
}
