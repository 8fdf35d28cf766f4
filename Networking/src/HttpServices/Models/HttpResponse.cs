using System;
using System.Net;

namespace Networking.HttpServices.Models
{
    /// <summary>
    /// Outcome of one request. Transport errors and cancellation are kept in CallingException
    /// instead of being thrown; ResponseData is set only for a success status.
    /// </summary>
    public class HttpResponse<T>
    {
        #region properties

        public HttpStatusCode StatusCode { get; set; }

        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        public Exception CallingException { get; set; }

        /// <summary>
        /// True when the request failed with an exception other than a cancellation.
        /// </summary>
        public bool HasNonOperationCanceledException => CallingException != null && !(CallingException is OperationCanceledException);

        public T ResponseData { get; set; }

        #endregion
    }
}
