/*
 * Shows an Android alert dialog with an optional drawable image, an optional text row, an Ok
 * button, and optionally a Cancel button and a custom neutral button. It returns a task that tells
 * whether Ok was chosen. The constructor builds a ScrollView that holds a vertical layout.
 * ShowAsync adds the image and text to that layout on the UI thread and then shows the dialog. Ok
 * completes the task with true; Cancel, dismissal or a finishing activity complete it with false.
 * The neutral button only runs the stored action. Set the properties and the custom button before
 * ShowAsync, because they are read while the dialog is built.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using DroidContextHolder;
using Shared.NativeDialogs.Interfaces;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.NativeDialogs.Droid.InterfaceImplementations.ImageMessageDialog))]

namespace Shared.NativeDialogs.Droid.InterfaceImplementations
{
    public class ImageMessageDialog : Java.Lang.Object, IDialogInterfaceOnDismissListener, IImageMessageDialog, IDialogInterfaceOnClickListener
    {
        private ScrollView _layoutRoot;
        private LinearLayout _layout;
        private string _actionButtonText;
        private Action _actionButtonAction;
        /// <summary>
        /// Created only in the constructor, so the first result settles every later ShowAsync on
        /// this instance.
        /// </summary>
        private TaskCompletionSource<bool> _dialogCompletion;

        /// <inheritdoc />
        public string Title { get; set; }

        /// <inheritdoc />
        public string Content { get; set; }

        /// <inheritdoc />
        public string ImageSource { get; set; }

        /// <inheritdoc />
        public bool HasOkCancel { get; set; }

        /// <inheritdoc />
        public string CancelButtonText { get; set; }

        /// <summary>
        /// The layout is built once here and reused by each ShowAsync.
        /// </summary>
        public ImageMessageDialog()
        {
            _dialogCompletion = new TaskCompletionSource<bool>();
            _layout = CreateLayout();
        }

        /// <summary>
        /// ShowAsync adds the neutral button only when the text is non-empty and the action is not
        /// null. A later call replaces the earlier pair.
        /// </summary>
        public void AddCustomActionButton(string text, Action action)
        {
            _actionButtonText = text;
            _actionButtonAction = action;
        }

        public Task<bool> ShowAsync()
        {
            ContextHolder.FormsContext?.RunOnUiThread(() =>
            {
                var dialog = new AlertDialog.Builder(ContextHolder.FormsContext);
                dialog.SetTitle(Title);

                // The image row comes first, so it sits above the content text.
                if (!string.IsNullOrEmpty(ImageSource))
                {
                    // ImageSource names the drawable passed to ResourceManager.GetDrawable
                    // together with the forms context.
                    Drawable drawable = ResourceManager.GetDrawable(ContextHolder.FormsContext, ImageSource);
                    ImageView icon = new ImageView(ContextHolder.FormsContext);
                    icon.SetImageDrawable(drawable);
                    _layout.AddView(icon);
                }

                if (!string.IsNullOrEmpty(Content))
                {
                    var contentLabel = CreateLabel(Content);
                    var row = CreateLinearLayoutRow();
                    row.AddView(contentLabel);

                    _layout.AddView(row);
                }


                // The dialog shows the ScrollView root, so a tall image or long text scrolls.
                dialog.SetView(_layoutRoot);
                dialog.SetPositiveButton("Ok", OnOkClick);

                // Without HasOkCancel there is no Cancel button. False then comes only from
                // dismissal or a finishing activity.
                if(HasOkCancel)
                {
                    dialog.SetNegativeButton(CancelButtonText, OnCancelClick);
                }
                

                if (!string.IsNullOrEmpty(_actionButtonText) && _actionButtonAction != null)
                {
                    // Passing this routes the click to OnClick, the
                    // IDialogInterfaceOnClickListener member.
                    dialog.SetNeutralButton(_actionButtonText, this);
                }


                // Event to invoke when the user clicks outside the dialog or presses the back button. This only exists on higher
                // API's so we check before assigning the event.
                if ((int)Build.VERSION.SdkInt >= 17)
                {
                    dialog.SetOnDismissListener(this);
                }

                // The dialog is not shown on a finishing activity, and the caller gets false.
                if (!ContextHolder.FormsContext.IsFinishing)
                {
                    dialog.Show();
                }
                else
                {
                    _dialogCompletion.SetResult(false);
                }
            });

            return _dialogCompletion.Task;
        }

        /// <summary>
        /// Creates the base layout for our input dialog and adds it to our <see cref="ScrollView"/> root.
        /// </summary>
        /// <returns>The base layout of the input dialog.</returns>
        private LinearLayout CreateLayout()
        {
            _layoutRoot = new ScrollView(ContextHolder.FormsContext)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            var layout = new LinearLayout(ContextHolder.FormsContext)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            };
            layout.SetPadding(12, 12, 12, 12);

            _layoutRoot.AddView(layout);

            return layout;
        }

        private LinearLayout CreateLinearLayoutRow()
        {
            var linearLayout = new LinearLayout(ContextHolder.FormsContext)
            {
                Orientation = Orientation.Horizontal
            };
            linearLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            linearLayout.SetPadding(0, 6, 0, 6);
            return linearLayout;
        }

        private TextView CreateLabel(string labelText)
        {
            var label = new TextView(ContextHolder.FormsContext)
            {
                Text = labelText,
            };
            label.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1);
            return label;
        }

        private void OnOkClick(object sender, DialogClickEventArgs e)
        {
            // Each completion handler checks IsCompleted, so a dismissal after Ok keeps true as
            // the result.
            if (!_dialogCompletion.Task.IsCompleted)
            {
                _dialogCompletion.SetResult(true);
            }
        }

        private void OnCancelClick(object sender, DialogClickEventArgs e)
        {
            if (!_dialogCompletion.Task.IsCompleted)
            {
                _dialogCompletion.SetResult(false);
            }
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            if (!_dialogCompletion.Task.IsCompleted)
            {
                _dialogCompletion.SetResult(false);
            }
        }

        /// <summary>
        /// Runs the custom action without touching the task. AlertDialog buttons close the dialog,
        /// so on API 17 and up the dismissal that follows completes the task with false.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
           if(_actionButtonAction != null)
            {
                _actionButtonAction();
            }
        }
    }
}
