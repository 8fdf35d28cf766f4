using System;
using System.Security.Cryptography;
using System.Text;
using Welrazo.ExceptionsReporting;

namespace Welrazo.Cryptography
{
    /// <summary>
    /// AES-256 in CBC mode with PKCS7 padding, under one key and IV fixed for the app. The same text
    /// therefore always gives the same bytes, which the repositories rely on to look rows up by
    /// encrypted key. The output holds the cipher bytes only.
    /// </summary>
    public class AesManager : IAesManager
    {
        private const string KeyPassphrase = "Welrazo.Metronome.LocalData";
        private const int KeyDerivationIterations = 1000;
        private static readonly byte[] KeySalt = Encoding.UTF8.GetBytes("Welrazo.AesManager.Salt");

        private static readonly byte[] Key;
        private static readonly byte[] IV;

        /// <summary>
        /// Derived once per process: 32 bytes of key, then 16 bytes of IV from the same stream.
        /// </summary>
        static AesManager()
        {
            using (var keyDerivation = new Rfc2898DeriveBytes(KeyPassphrase, KeySalt, KeyDerivationIterations))
            {
                Key = keyDerivation.GetBytes(32);
                IV = keyDerivation.GetBytes(16);
            }
        }

        /// <summary>
        /// Returns null, after logging, when encryption fails (for example for null text).
        /// </summary>
        public byte[] Encrypt(string toEncrypt)
        {
            try
            {
                using (var aes = CreateAes())
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(toEncrypt);
                    return encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                }
            }
            catch (Exception ex)
            {
                ex.LogException(ExceptionTags.AesManager).ConfigureAwait(false);
                return null;
            }
        }

        /// <summary>
        /// Empty input gives an empty string. Returns null, after logging, when the bytes were not
        /// made by Encrypt.
        /// </summary>
        public string Decrypt(byte[] toDecrypt)
        {
            try
            {
                using (var aes = CreateAes())
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length));
                }
            }
            catch (Exception ex)
            {
                ex.LogException(ExceptionTags.AesManager).ConfigureAwait(false);
                return null;
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Key;
            aes.IV = IV;
            return aes;
        }
    }
}
