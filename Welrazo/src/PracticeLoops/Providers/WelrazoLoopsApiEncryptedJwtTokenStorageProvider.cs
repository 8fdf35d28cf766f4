/*
 * Persists the loops API JWT in application settings under a single key, encrypted with the AES
 * manager and stored as Base64 text. Reading the property decodes and decrypts the value on every
 * access. Writing encrypts the value and overwrites the stored one. The constructor resolves both
 * dependencies first and then makes sure the key exists.
 */
using Welrazo.Cryptography;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;
using System;

namespace Welrazo.PracticeLoops.Providers
{
    public class WelrazoLoopsApiEncryptedJwtTokenStorageProvider : IRestApiEncryptedJwtTokenStorageProvider
    {
        #region Fields
        private const string TokenKey = "LoopsApiJwtToken";

        private IApplicationSettings _settings;
        private IAesManager _aesManager;
        #endregion

        #region Properties
        protected IApplicationSettings Settings => _settings;

        protected IAesManager AesManager => _aesManager;

        public string JwtToken
        {
            get
            {
                byte[] encryptedToken = Convert.FromBase64String(_settings.GetValue<string>(TokenKey));

                return _aesManager.Decrypt(encryptedToken);
            }
            set
            {
                // Base64FormattingOptions.None keeps the stored text on one line, without inserted
                // line breaks.
                string encryptedToken = Convert.ToBase64String(_aesManager.Encrypt(value), Base64FormattingOptions.None);
                _settings.AddOrUpdateValue(TokenKey, encryptedToken);
            }
        }
        #endregion

        #region Constructor
        public WelrazoLoopsApiEncryptedJwtTokenStorageProvider()
        {
            _settings = DependencyResolver.GetApplicationSettings();
            _aesManager = DependencyResolver.LocalGetAesManager();

            InitializeDefaultValue();
        }

        #endregion

        #region Private methods
        private void InitializeDefaultValue()
        {
            // Adds the entry only when the key is absent, so an already stored token survives
            // construction.
            if (!_settings.Contains(TokenKey))
            {
                _settings.AddOrUpdateValue(TokenKey, string.Empty);
            }
        }
        #endregion
    }
}
