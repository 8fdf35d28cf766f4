/*
 * Shows a native Android alert dialog with a single-line text field and reports through a
 * Task<bool> whether the user confirmed the entry. ShowAsync first builds the input view from the
 * current IsNumericInputOnly value. It then builds the dialog on the UI thread and embeds that
 * view. Ok stores the field's text in TextEntered and completes with true. Cancel or dismissal set
 * TextEntered to null and complete with false. Each handler is guarded by IsCompleted, so only the
 * first outcome counts.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using DroidContextHolder;
using Shared.NativeDialogs.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.NativeDialogs.Droid.InterfaceImplementations.TextInputDialogManager))]

namespace Shared.NativeDialogs.Droid.InterfaceImplementations
{
    public class TextInputDialogManager : Java.Lang.Object, Android.Content.IDialogInterfaceOnDismissListener, ITextInputDialogManager
    {
        /// <summary>
        /// Wraps the EditText so that it can carry side margins inside the dialog's custom view
        /// area.
        /// </summary>
        private FrameLayout _inputContainer;
        private EditText _etInput;
        private TaskCompletionSource<bool> _renameCompletion;
        public string Title { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Read only when ShowAsync builds the input view, so it must be set before that call.
        /// </summary>
        public bool IsNumericInputOnly { get; set; }

        /// <summary>
        /// Holds the typed text after Ok and null after Cancel or dismissal.
        /// </summary>
        public string TextEntered { get; private set; }

        public bool HasOkCancel { get; set; }
        public string CustomOkButtonText { get; set; }
        public string CancelButtonText { get; set; }

        public TextInputDialogManager()
        {
            _renameCompletion = new TaskCompletionSource<bool>();
            IsNumericInputOnly = false;
        }

        private void CreateInputView()
        {
            // Density converts the 19dp side margins to pixels: a density of 1.5 gives 28.5, which
            // the int cast truncates to 28 pixels on each side.
            float density = ContextHolder.FormsContext.Resources.DisplayMetrics.Density;

            _etInput = new EditText(ContextHolder.FormsContext);
            _etInput.SetSingleLine(true);
            _etInput.SetMaxLines(1);

            if (IsNumericInputOnly)
            {
                // Limits the keyboard and the field to numeric input.
                _etInput.InputType = Android.Text.InputTypes.ClassNumber;
            }

            _inputContainer = new FrameLayout(ContextHolder.FormsContext);

            var layoutParams = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            layoutParams.LeftMargin = (int)(19.0f * density);
            layoutParams.RightMargin = (int)(19.0f * density);

            _etInput.LayoutParameters = layoutParams;
            _inputContainer.AddView(_etInput);
        }

        public Task<bool> ShowAsync()
        {
            CreateInputView();

            ContextHolder.FormsContext?.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(ContextHolder.FormsContext);

                builder.SetTitle(Title);
                builder.SetMessage(Content);
                builder.SetPositiveButton(string.IsNullOrEmpty(CustomOkButtonText) ? "Ok" : CustomOkButtonText, OnOkClick);

                if (HasOkCancel)
                {
                    builder.SetNegativeButton(CancelButtonText, OnCancelClick);
                }

                // The container, not the bare EditText, becomes the dialog's view, so the margins
                // set in CreateInputView take effect.
                builder.SetView(_inputContainer);

                if ((int)Android.OS.Build.VERSION.SdkInt >= 17)
                {
                    builder.SetOnDismissListener(this);
                }

                if (!ContextHolder.FormsContext.IsFinishing)
                {
                    builder.Show();
                }
                else
                {
                    _renameCompletion.SetResult(false);
                }
            });

            return _renameCompletion.Task;
        }

        private void OnOkClick(object sender, DialogClickEventArgs e)
        {
            if (!_renameCompletion.Task.IsCompleted)
            {
                TextEntered = _etInput.Text;
                _renameCompletion.SetResult(true);
            }
        }

        private void OnCancelClick(object sender, DialogClickEventArgs e)
        {
            if (!_renameCompletion.Task.IsCompleted)
            {
                TextEntered = null;
                _renameCompletion.SetResult(false);
            }
        }

        /// <summary>
        /// Android dismisses the dialog after a button click, so this also runs after OnOkClick;
        /// the guard keeps the true result and the captured text.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            if (!_renameCompletion.Task.IsCompleted)
            {
                TextEntered = null;
                _renameCompletion.SetResult(false);
            }
        }

        public void AddCustomActionButton(string text, Action action)
        {
            // Always throws, so this implementation never adds a neutral button.
            throw new NotSupportedException();
        }
    }
}
