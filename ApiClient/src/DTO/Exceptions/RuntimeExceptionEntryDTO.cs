/*
 * Full exception report sent by ExceptionsApiPostRequestsManager, pairing the client id, device,
 * app version, state and recent command with the exception chain.
 */
using System;

namespace ApiClient.DTO.Exceptions
{
    public class RuntimeExceptionEntryDTO : DTOBase
    {
        public Guid ApiClientId { get; set; }


        public DeviceInfoDTO DeviceInfo { get; set; }

      
        public DateTime DateTime { get; set; }

      
        public string ApplicationVersion { get; set; }

      
        public string Tag { get; set; }

      
        public string ApplicationState { get; set; }


        public string RecentlyCalledCommandActionName { get; set; }


        public RuntimeExceptionDTO Exception { get; set; }
    }
}
