/*
 * Shows a native Android progress dialog while a caller-supplied task runs, and reports whether
 * that task ran to completion. The native dialog is created in the constructor, so the Title,
 * Content and IsCancelable setters push their values straight into it. ShowAsync hooks the show
 * event and displays the dialog. Once the dialog appears, the handler awaits TaskToPerform,
 * completes the returned task and dismisses the dialog.
 */
using System.Threading.Tasks;
using DroidContextHolder;
using Shared.NativeDialogs.Interfaces;
using Xamarin.Forms;
using AProgressDialog = Android.App.ProgressDialog;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.NativeDialogs.Droid.InterfaceImplementations.ProgressDialog))]

namespace Shared.NativeDialogs.Droid.InterfaceImplementations
{
    public class ProgressDialog : IProgressDialog
    {
        private string _title;
        private string _content;
        private bool _isCancelable;
        private AProgressDialog _progressDialog;
        private TaskCompletionSource<bool> _taskProcessingCompletion;

        public ProgressDialog()
        {
            _taskProcessingCompletion = new TaskCompletionSource<bool>();
            _progressDialog = new AProgressDialog(ContextHolder.FormsContext);
        }

        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                _progressDialog.SetMessage(_content);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                _progressDialog.SetTitle(_title);
            }
        }

        public bool IsCancelable
        {
            get => _isCancelable;
            set
            {
                _isCancelable = value;
                _progressDialog.SetCancelable(_isCancelable);
            }
        }

        /// <summary>
        /// Must be assigned before ShowAsync, because the show handler awaits it as soon as the
        /// dialog appears.
        /// </summary>
        public Task TaskToPerform { get; set; }

        public Task<bool> ShowAsync()
        {
            ContextHolder.FormsContext?.RunOnUiThread(() =>
            {
                _progressDialog.ShowEvent += ProgressDialog_ShowEvent;

                if (!ContextHolder.FormsContext.IsFinishing)
                {
                    _progressDialog.Show();
                }
                else
                {
                    _taskProcessingCompletion.SetResult(false);
                }
            });

            return _taskProcessingCompletion.Task;
        }

        /// <summary>
        /// Posts the change to the main thread, so TaskToPerform can report progress from a
        /// background thread.
        /// </summary>
        public void SetProgressMessage(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _progressDialog.SetMessage(message);
            });
        }

        /// <summary>
        /// Exceptions from TaskToPerform are swallowed, and the result comes from its Status
        /// instead. A faulted or canceled task gives false, and a completed task gives true.
        /// </summary>
        private async void ProgressDialog_ShowEvent(object sender, System.EventArgs e)
        {
            try
            {
                await TaskToPerform;
            }
            catch (System.Exception)
            {
            }

            if (TaskToPerform.Status == TaskStatus.RanToCompletion)
            {
                _taskProcessingCompletion.SetResult(true);
            }
            else
            {
                _taskProcessingCompletion.SetResult(false);
            }

            // Unsubscribing stops a later show of the same native dialog from running this handler
            // again.
            _progressDialog.ShowEvent -= ProgressDialog_ShowEvent;
            _progressDialog.Dismiss();
        }
    }
}
