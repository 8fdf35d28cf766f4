using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DroidContextHolder;
using DroidContextHolder.OnActivityResultPropagation;

namespace Shared.FilePicker.Droid.Helpers
{
    internal static class ActivityResultRequester
    {
        /// <summary>
        /// Starts the intent from the Forms activity and waits for the result that activity passes
        /// on through IOnActivityResultEventPropagator; gives the result's data when it is Ok, and
        /// null when the user backs out.
        /// </summary>
        public static Task<Intent> StartActivityForResultAsync(Intent intent, int requestCode)
        {
            var activity = ContextHolder.FormsContext;
            var propagator = (IOnActivityResultEventPropagator)activity;
            var completion = new TaskCompletionSource<Intent>(TaskCreationOptions.RunContinuationsAsynchronously);

            void OnActivityResultOccurred(object sender, ActivityResultEventArgs e)
            {
                if (e.RequestCode != requestCode)
                {
                    return;
                }
                propagator.OnActivityResultOccurred -= OnActivityResultOccurred;
                completion.TrySetResult(e.ResultCode == Result.Ok ? e.Data : null);
            }

            propagator.OnActivityResultOccurred += OnActivityResultOccurred;
            activity.RunOnUiThread(() => activity.StartActivityForResult(intent, requestCode));
            return completion.Task;
        }
    }
}
