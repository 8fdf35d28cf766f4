/*
 * Shows a native Android alert dialog and reports through a Task<bool> whether the user confirmed
 * it. Callers set the properties and can add a neutral button, then call ShowAsync, which builds
 * the dialog on the UI thread and returns the task of one completion source. Ok completes that
 * task with true, and Cancel or dismissal complete it with false. Each handler checks IsCompleted
 * first, so only the first outcome counts.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DroidContextHolder;
using Shared.NativeDialogs.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.NativeDialogs.Droid.InterfaceImplementations.MessageDialog))]

namespace Shared.NativeDialogs.Droid.InterfaceImplementations
{
    /// <summary>
    /// Inherits Java.Lang.Object so that Android can take it as the dismiss listener and as the
    /// neutral button's click listener.
    /// </summary>
    public class MessageDialog : Java.Lang.Object, Android.Content.IDialogInterfaceOnDismissListener, IMessageDialog, IDialogInterfaceOnClickListener
    {
        /// <summary>
        /// Created once in the constructor, so each instance produces a single result.
        /// </summary>
        private TaskCompletionSource<bool> _resultCompletion;
        private string _actionButtonText;
        private Action _actionButtonAction;
        public string Title { get; set; }

        public string Content { get; set; }
        public bool HasOkCancel { get; set; }
        public string CustomOkButtonText { get; set; }
        public string CancelButtonText { get; set; }

        public MessageDialog()
        {
            _resultCompletion = new TaskCompletionSource<bool>();
        }

        public void AddCustomActionButton(string text, Action action)
        {
            _actionButtonText = text;
            _actionButtonAction = action;
        }

        public Task<bool> ShowAsync()
        {
            ContextHolder.FormsContext?.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(ContextHolder.FormsContext);

                builder.SetTitle(Title);
                builder.SetMessage(Content);
                // A null or empty CustomOkButtonText falls back to the label Ok.
                builder.SetPositiveButton(string.IsNullOrEmpty(CustomOkButtonText) ? "Ok" : CustomOkButtonText, OnOkClick);

                if (HasOkCancel)
                {
                    builder.SetNegativeButton(CancelButtonText, OnCancelClick);
                }

                // The neutral button appears only when AddCustomActionButton supplied both text
                // and an action.
                if (!string.IsNullOrEmpty(_actionButtonText) && _actionButtonAction != null)
                {
                    builder.SetNeutralButton(_actionButtonText, this);
                }

                if ((int)Android.OS.Build.VERSION.SdkInt >= 17)
                {
                    builder.SetOnDismissListener(this);
                }

                // A finishing activity cannot host the dialog, so the task completes with false at
                // once rather than waiting on a dialog that never appears.
                if (!ContextHolder.FormsContext.IsFinishing)
                {
                    builder.Show();
                }
                else
                {
                    _resultCompletion.SetResult(false);
                }
            });

            return _resultCompletion.Task;
        }

        private void OnOkClick(object sender, DialogClickEventArgs e)
        {
            if (!_resultCompletion.Task.IsCompleted)
            {
                _resultCompletion.SetResult(true);
            }
        }

        private void OnCancelClick(object sender, DialogClickEventArgs e)
        {
            if (!_resultCompletion.Task.IsCompleted)
            {
                _resultCompletion.SetResult(false);
            }
        }

        /// <summary>
        /// Android dismisses the dialog after a button click, so this also runs after OnOkClick;
        /// the guard keeps that earlier true.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            if (!_resultCompletion.Task.IsCompleted)
            {
                _resultCompletion.SetResult(false);
            }
        }

        /// <summary>
        /// Only the neutral button registers this instance as its click listener, so this runs just
        /// the custom action and leaves the task alone.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            _actionButtonAction?.Invoke();
        }
    }
}
