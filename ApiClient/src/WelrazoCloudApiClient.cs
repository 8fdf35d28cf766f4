/*
 * Static entry point for the cloud backup and loop-ownership managers. Each call builds a new
 * instance whose HTTP service is created on its first request.
 */
using ApiClient.Abstractions;
using ApiClient.DTO.WelrazoCloudBackups;
using ApiClient.InterfaceImplementations;
using Networking.HttpServices.Models;

namespace ApiClient
{
    public static class WelrazoCloudApiClient
    {
        public static IWelrazoCloudApiBackupRequestsManager GetBackupsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new WelrazoCloudApiBackupRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }

        public static IWelrazoCloudApiLoopsRequestsManager GetLoopsManager(string baseUrl, bool isSslValidationEnabled)
        {
            var result = new WelrazoCloudApiLoopsRequestsManager(baseUrl, isSslValidationEnabled);

            return result;
        }
    }
}
