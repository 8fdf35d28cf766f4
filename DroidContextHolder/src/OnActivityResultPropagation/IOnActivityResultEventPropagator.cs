using System;
using Android.App;
using Android.Content;

namespace DroidContextHolder.OnActivityResultPropagation
{
    /// <summary>
    /// Implemented by the activity to pass its OnActivityResult calls to listeners.
    /// </summary>
    public interface IOnActivityResultEventPropagator
    {
        event EventHandler<ActivityResultEventArgs> OnActivityResultOccurred;
    }

    public class ActivityResultEventArgs : EventArgs
    {
        public int RequestCode { get; set; }

        public Result ResultCode { get; set; }

        public Intent Data { get; set; }
    }
}
