/*
 * Uploads locally stored exception entries to the runtime exceptions API and trims the sent ones
 * from the local JSON file. SendExceptionsIfPresent loads the file, builds one device description
 * and one API client, then posts the entries in order. On a 401 it refreshes the JWT once and
 * retries that entry. It counts how many leading entries were accepted and passes that count to
 * RemoveSentEntries, which re-reads the file and drops that many from the front. The DTO
 * conversion copies fields and recurses through inner exceptions.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using ApiClient;
using ApiClient.Abstractions;
using ApiClient.DTO.Authentication;
using ApiClient.DTO.Exceptions;
using ExceptionsReporting.Models;
using Networking.HttpServices.Models;
using Shared.FilePicker.Interfaces;
using Welrazo.Helpers;
using Welrazo.RestAds.Providers;

namespace Welrazo.ExceptionsReporting
{
    /// <summary>
    /// Sends the exception entries that ExceptionExtensions.LogException stored in exceptions.json
    /// to the runtime exceptions API, oldest first, and removes each one sent from the file. It
    /// stops at the first entry not accepted, which stays for the next call.
    /// </summary>
    public class ExceptionsReportingManager : IExceptionsReportingManager
    {
        /// <summary>
        /// A relative name used with an empty directory for the existence check, the read and the
        /// write, so all three address the same file.
        /// </summary>
        private const string ExceptionsFileName = "exceptions.json";

        public async Task SendExceptionsIfPresent()
        {
            // Nothing here may log an exception: a failed report would add an entry to the file
            // it is sending.
            try
            {
                ILocalFileManager localFileManager = DependencyResolver.GetLocalFileManager();
                ExceptionsFile exceptionsFile = await LoadExceptionsFile(localFileManager).ConfigureAwait(false);
                // A missing file, a null list and an empty list all return here, before any API
                // client or token work.
                if (exceptionsFile?.Exceptions == null || !exceptionsFile.Exceptions.Any())
                {
                    return;
                }

                IRestAdsSettingsProvider restApiSettingsProvider = DependencyResolver.LocalGetRestAdsSettingsProvider();
                IExceptionsApiPostRequestsManager exceptionsApiPostRequestsManager = RestApiClient.GetExceptionReportCommandsManager(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled);
                // Built once and shared by every entry sent in this call.
                DeviceInfoDTO deviceInfo = CreateDeviceInfo();

                // Counts a contiguous prefix. With five entries and the third rejected, sentCount
                // is 2 and entries three to five stay in the file.
                int sentCount = 0;
                foreach (ExceptionEntry exceptionEntry in exceptionsFile.Exceptions)
                {
                    RuntimeExceptionEntryDTO runtimeExceptionEntry = CreateRuntimeExceptionEntry(exceptionEntry, restApiSettingsProvider.ApiClientId, deviceInfo);

                    HttpResponse<string> response = await exceptionsApiPostRequestsManager.ReportRuntimeException(restApiSettingsProvider.JwtToken, runtimeExceptionEntry).ConfigureAwait(false);
                    // A 401 triggers one token refresh and one retry. If the retry also fails, the
                    // check below ends the loop.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Stores the new token on the provider, so later entries in this loop use
                        // it as well.
                        await RefreshToken(restApiSettingsProvider).ConfigureAwait(false);
                        response = await exceptionsApiPostRequestsManager.ReportRuntimeException(restApiSettingsProvider.JwtToken, runtimeExceptionEntry).ConfigureAwait(false);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        // Stopping rather than skipping keeps all sent entries at the front of the
                        // file, which RemoveSentEntries relies on.
                        break;
                    }

                    sentCount++;
                }

                if (sentCount > 0)
                {
                    await RemoveSentEntries(localFileManager, sentCount).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // The entries stay in the file for the next call.
            }
        }

        #region Private methods
        /// <summary>
        /// Returns null when there is no file or it is empty.
        /// </summary>
        private static async Task<ExceptionsFile> LoadExceptionsFile(ILocalFileManager localFileManager)
        {
            // The same location that ExceptionExtensions checks and writes.
            if (!localFileManager.GetFileInfo(ExceptionsFileName).Exists)
            {
                return null;
            }

            string exceptionsFileContent = await localFileManager.LoadTextFileAsync(string.Empty, ExceptionsFileName).ConfigureAwait(false);

            // Property names are matched case-insensitively when reading. Empty content gives
            // null, the same as a missing file.
            return string.IsNullOrEmpty(exceptionsFileContent) ? null : JsonSerializer.Deserialize<ExceptionsFile>(exceptionsFileContent, StaticValues.CaseInsensitiveJsonSerializationOptions);
        }

        /// <summary>
        /// Reads the file again, because LogException may have appended entries while sending;
        /// entries are only ever appended, so the sent ones are still the first.
        /// </summary>
        private static async Task RemoveSentEntries(ILocalFileManager localFileManager, int sentCount)
        {
            ExceptionsFile exceptionsFile = await LoadExceptionsFile(localFileManager).ConfigureAwait(false);

            // Skipping past the end yields an empty list, which is still written. The next call
            // then finds no entries and returns early.
            exceptionsFile.Exceptions = exceptionsFile.Exceptions.Skip(sentCount).ToList();

            await localFileManager.WriteTextFileAsync(string.Empty, ExceptionsFileName, JsonSerializer.Serialize(exceptionsFile)).ConfigureAwait(false);
        }

        private static async Task RefreshToken(IRestAdsSettingsProvider restApiSettingsProvider)
        {
            IClientAuthenticator clientAuthenticator = RestApiClient.GetClientAuthenticator(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled);
            HttpResponse<AuthorizationToken> authorizationToken = await clientAuthenticator.GetAuthorizationToken(
                DependencyResolver.LocalGetWelrazoRestApiCredentialsProvider().GetApiCredentials()).ConfigureAwait(false);

            // Without token data the old JwtToken stays, so the retry uses it.
            if (authorizationToken.ResponseData != null)
            {
                restApiSettingsProvider.JwtToken = authorizationToken.ResponseData.Token;
            }
        }

        private static DeviceInfoDTO CreateDeviceInfo()
        {
            // A null retriever or null information leaves all three device fields null.
            var deviceInformation = DependencyResolver.GetDeviceInfoRetriever()?.GetDeviceInformation();

            return new DeviceInfoDTO
            {
                Manufacturer = deviceInformation?.Manufacturer,
                Model = deviceInformation?.Model,
                SystemVersion = deviceInformation?.SystemVersion
            };
        }

        private static RuntimeExceptionEntryDTO CreateRuntimeExceptionEntry(ExceptionEntry exceptionEntry, Guid apiClientId, DeviceInfoDTO deviceInfo)
        {
            return new RuntimeExceptionEntryDTO
            {
                ApiClientId = apiClientId,
                DeviceInfo = deviceInfo,
                DateTime = exceptionEntry.DateTime,
                ApplicationVersion = exceptionEntry.ApplicationVersion,
                Tag = exceptionEntry.Tag,
                ApplicationState = exceptionEntry.ApplicationState,
                RecentlyCalledCommandActionName = exceptionEntry.RecentlyCalledCommandActionName,
                Exception = CreateRuntimeException(exceptionEntry.Exception)
            };
        }

        /// <summary>
        /// Follows the inner exception chain recursively and stops at a null exception, so the DTO
        /// chain has the same depth as the model chain.
        /// </summary>
        private static RuntimeExceptionDTO CreateRuntimeException(ExceptionModel exception)
        {
            if (exception == null)
            {
                return null;
            }

            return new RuntimeExceptionDTO
            {
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                Type = exception.Type,
                InnerException = CreateRuntimeException(exception.InnerException)
            };
        }
        #endregion
    }
}
