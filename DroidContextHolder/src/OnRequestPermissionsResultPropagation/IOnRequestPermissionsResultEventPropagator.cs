using System;
using Android.Content.PM;

namespace DroidContextHolder.OnRequestPermissionsResultPropagation
{
    /// <summary>
    /// Implemented by the activity to pass its OnRequestPermissionsResult calls to listeners.
    /// </summary>
    public interface IOnRequestPermissionsResultEventPropagator
    {
        event EventHandler<RequestPermissionsResultEventArgs> OnRequestPermissionsResultOccurred;
    }

    public class RequestPermissionsResultEventArgs : EventArgs
    {
        public int RequestCode { get; set; }

        public string[] Permissions { get; set; }

        public Permission[] GrantResults { get; set; }
    }
}
