/*
 * Shows an Android alert dialog with a scrolling message and one checkbox, and hands the checkbox
 * state back through a task. ShowAsync returns the task of a shared TaskCompletionSource at once,
 * then builds the views and dialog on the UI thread of ContextHolder.FormsContext. The Ok handler
 * completes the task with the checkbox value, while dismissal or a finishing activity completes it
 * with false. Each handler checks IsCompleted first, so whichever runs first decides the result.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using DroidContextHolder;
using Shared.NativeDialogs.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.NativeDialogs.Droid.InterfaceImplementations.CheckboxMessageDialog))]

namespace Shared.NativeDialogs.Droid.InterfaceImplementations
{
    /// <inheritdoc />
    public class CheckboxMessageDialog : Java.Lang.Object, IDialogInterfaceOnDismissListener, ICheckboxMessageDialog
    {
        /// <summary>
        /// Completed once per showing. Ok yields the checkbox state; dismissal or a finishing
        /// activity yields false.
        /// </summary>
        private TaskCompletionSource<bool> _resultCompletion;
        private CheckBox _checkbox;
        private TextView _textView;
        private LinearLayout _layout;
        public CheckboxMessageDialog()
        {
            _resultCompletion = new TaskCompletionSource<bool>();
        }

        /// <inheritdoc />
        public string Title { get; set; }

        /// <inheritdoc />
        public string Content { get; set; }

        /// <inheritdoc />
        public string CheckboxLabel { get; set; }

        /// <inheritdoc />
        public Task<bool> ShowAsync()
        {
            // A finished source cannot be set again, so a new showing gets a fresh one. A still
            // pending source is reused, so two overlapping calls share one task.
            if (_resultCompletion.Task.IsCompleted)
            {
                _resultCompletion = new TaskCompletionSource<bool>();
            }

            // The task is returned before this lambda runs. If FormsContext is null nothing is
            // posted, and the returned task never completes.
            ContextHolder.FormsContext?.RunOnUiThread(() =>
            {
                // Views are rebuilt for every showing, so the fields always point at the latest
                // dialog's views, which OnOkClick reads.
                CreateLayout();
                _textView.Text = Content;
                _checkbox.Text = CheckboxLabel;
                var dialog = new AlertDialog.Builder(ContextHolder.FormsContext);
                dialog.SetTitle(Title);
                dialog.SetPositiveButton("Ok", OnOkClick);
                dialog.SetView(_layout);

                // Event to invoke when the user clicks outside the dialog or presses the back button. This only exists on higher
                // API's so we check before assigning the event.
                if ((int)Build.VERSION.SdkInt >= 17)
                {
                    // Passing this makes OnDismiss run when no button completed the task. Below
                    // API 17 only Ok or a finishing activity completes it.
                    dialog.SetOnDismissListener(this);
                }

                // A dialog is not shown on a finishing activity; the caller still gets false.
                if (!ContextHolder.FormsContext.IsFinishing)
                {
                    dialog.Show();
                }
                else
                {
                    _resultCompletion.SetResult(false);
                }
            });

            return _resultCompletion.Task;
        }

        private void CreateLayout()
        {
            _layout = new LinearLayout(ContextHolder.FormsContext)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
            };
            _layout.SetPadding(0, 6, 0, 6);

            _textView = new TextView(ContextHolder.FormsContext);

            // Long content is capped at 20 visible lines and scrolls inside the text view instead
            // of stretching the dialog.
            _textView.SetMaxLines(20);
            _textView.MovementMethod = new ScrollingMovementMethod();
            _textView.ScrollBarStyle = ScrollbarStyles.InsideOverlay;
            _textView.VerticalScrollBarEnabled = true;
            _textView.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            _textView.SetPadding(12, 6, 12, 6);

            _checkbox = new CheckBox(ContextHolder.FormsContext);
            _checkbox.Checked = false;
            _checkbox.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            _textView.SetPadding(12, 0, 12, 0);
            _layout.AddView(_textView);
            _layout.AddView(_checkbox);
        }

        private void OnOkClick(object sender, DialogClickEventArgs e)
        {
            if (!_resultCompletion.Task.IsCompleted)
            {
                // The dismiss that follows this click finds the task completed and keeps the
                // checkbox result.
                _resultCompletion.SetResult(_checkbox.Checked);
            }
        }

        public void OnDismiss(global::Android.Content.IDialogInterface dialog)
        {
            if (!_resultCompletion.Task.IsCompleted)
            {
                _resultCompletion.SetResult(false);
            }
        }
    }
}
