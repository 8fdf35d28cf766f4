/*
 * Builds an Android form dialog whose rows are bound by reflection to the properties of an
 * INotifyPropertyChanged model, and returns through a task whether the user confirmed. Each Add
 * call appends a labelled row to a vertical layout inside a ScrollView and keys the input view by
 * model property name. Edits flow into the model while the model's PropertyChanged handler is
 * unhooked. Model changes flow back into text fields while their TextChanged handler is unhooked,
 * so neither direction feeds back into the other. Ok, Cancel and dismissal each unhook the model,
 * dispose the custom view if it is disposable, clear the ScrollView and complete the task once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DroidContextHolder;
using Shared.NativeDialogs.Interfaces;
using Color = Android.Graphics.Color;
using Orientation = Android.Widget.Orientation;
using View = Android.Views.View;
using Xamarin.Forms.Platform.Android;

using XF_View = Xamarin.Forms.View;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.NativeDialogs.Droid.InterfaceImplementations.FormInputDialog))]

namespace Shared.NativeDialogs.Droid.InterfaceImplementations
{
    /// <inheritdoc cref="IFormInputDialog" />
    public class FormInputDialog : Java.Lang.Object, IDialogInterfaceOnDismissListener, IFormInputDialog
    {
        /// <summary>
        /// Created only in the constructor. Ok sets it to true; Cancel, dismissal or a finishing
        /// activity set it to false. Once completed, later ShowAsync calls return the same finished
        /// task.
        /// </summary>
        private TaskCompletionSource<bool> _inputCompletion;
        private ScrollView _layoutRoot;
        private LinearLayout _layout;
        /// <summary>
        /// Set by a touch-down on a spinner and cleared after one selection is written. This lets
        /// user selections reach the model but not the one caused by SetSelection.
        /// </summary>
        private bool _hasUserClicked;
        private INotifyPropertyChanged _model;
        private System.Type _modelType;
        /// <summary>
        /// Bounds for int inputs, keyed by model property name. Clamping happens only when both
        /// bounds for a key have values.
        /// </summary>
        private Dictionary<string, int?> _minValues;
        private Dictionary<string, int?> _maxValues;
        private Dictionary<string, Action<int>> _onUpdateActions;
        /// <summary>
        /// Every input view, keyed by model property name. Model_PropertyChanged finds views here.
        /// Dictionary.Add throws if the same property name is added twice, so each property can
        /// have only one input.
        /// </summary>
        private Dictionary<string, View> _addedViews;

        private XF_View _customView;

        /// <inheritdoc />
        public string Content { get; set; }

        /// <inheritdoc />
        public string Title { get; set; }

        /// <inheritdoc />
        public string CancelButtonText { get; set; }

        /// <inheritdoc />
        public INotifyPropertyChanged Model
        {
            get
            {
                return _model;
            }
            set
            {
                // A null value throws at GetType. Model must be set before any field is edited,
                // because the text handler unhooks from _model directly.
                _model = value;
                _modelType = _model.GetType();
                _model.PropertyChanged += Model_PropertyChanged;
            }
        }

        /// <summary>
        /// Creates a new instance of the form input dialog. 
        /// </summary>
        public FormInputDialog()
        {
            _inputCompletion = new TaskCompletionSource<bool>();
            // The ScrollView root and layout are built once, so every Add call before ShowAsync
            // lands in the same dialog view.
            _layout = CreateLayout();
            _minValues = new Dictionary<string, int?>();
            _maxValues = new Dictionary<string, int?>();
            _onUpdateActions = new Dictionary<string, Action<int>>();
            _addedViews = new Dictionary<string, View>();
            _hasUserClicked = false;
        }

        /// <inheritdoc />
        public void AddCustomView(XF_View view, int heightRequest)
        {
            // Only the first custom view is kept; later calls return without adding anything.
            if (_customView != null)
                return;

            _customView = view;
            var row = GetRowLinearLayout();
            // CreateRenderer turns the Xamarin.Forms view into a native Android view that the row
            // can host.
            var customViewRenderer = Platform.CreateRenderer(view);
            var customViewLayoutParams = row.LayoutParameters;
            // The row height is fixed to heightRequest in LayoutParams units, which are pixels.
            customViewLayoutParams.Height = heightRequest;
            row.LayoutParameters = customViewLayoutParams;
            row.AddView(customViewRenderer.View);
            _layout.AddView(row);
        }

        /// <inheritdoc />
        public void AddDropdownInput(string labelContent, string modelPropertyName, IEnumerable<string> dropdownValues, int defaultSelectedIndex)
        {
            var defaultValue = 4;
            for (int i = 0; i < dropdownValues.Count(); i++)
            {
                if (i == defaultSelectedIndex)
                    int.TryParse(dropdownValues.ElementAt(i), out defaultValue);
            }

            var row = GetRowLinearLayout();
            var label = GetLabel(labelContent);

            var dropdown = new Spinner(ContextHolder.FormsContext)
            {
                Tag = modelPropertyName,
                LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1)
            };

            dropdown.SetGravity(GravityFlags.CenterVertical | GravityFlags.Left);
            dropdown.TextAlignment = TextAlignment.Center;
            // Touch sets the flag that Spinner_ItemSelected requires, so selections made in code
            // are not written to the model.
            dropdown.Touch += Spinner_Touch;
            dropdown.ItemSelected += Spinner_ItemSelected;

            // Both the closed spinner and its drop-down rows use the spinner_centered layout.
            var spinnerAdapter = new ArrayAdapter<string>(ContextHolder.FormsContext, Resource.Layout.spinner_centered);
            spinnerAdapter.SetDropDownViewResource(Resource.Layout.spinner_centered);
            dropdown.Adapter = spinnerAdapter;
            spinnerAdapter.Clear();

            foreach (var item in dropdownValues)
            {
                spinnerAdapter.Add(item);
            }

            // The initial selection comes from the index. _hasUserClicked is still false here, so
            // the ItemSelected this triggers leaves the model unchanged.
            dropdown.SetSelection(defaultSelectedIndex);

            row.AddView(label);
            row.AddView(dropdown);

            _addedViews.Add(modelPropertyName, dropdown);

            _layout.AddView(row);
        }

        /// <inheritdoc />
        public void AddIntInput(string labelContent, string modelPropertyName, int defaultValue, int? minValue, int? maxValue, Action<int> onChangeAction = null)
        {
            var row = GetRowLinearLayout();
            var label = GetLabel(labelContent);

            // The default text is set before TextChanged is hooked, so it is not written to the
            // model.
            var input = new EditText(ContextHolder.FormsContext)
            {
                Tag = modelPropertyName,
                InputType = InputTypes.ClassNumber,
                Text = defaultValue.ToString(),
                TextAlignment = TextAlignment.Center,
                Gravity = GravityFlags.Center,
                LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1),
                ImeOptions = ImeAction.Done,
            };
            input.SetBackgroundColor(Color.Transparent);

            input.TextChanged += EditText_TextChanged;
            input.FocusChange += EditText_FocusChange;

            row.AddView(label);
            row.AddView(input);

            // Both bounds are stored even when null, so the keys exist; EditText_TextChanged
            // checks HasValue itself.
            _minValues.Add(modelPropertyName, minValue);
            _maxValues.Add(modelPropertyName, maxValue);
            _addedViews.Add(modelPropertyName, input);
            if (onChangeAction != null) _onUpdateActions.Add(modelPropertyName, onChangeAction);

            _layout.AddView(row);
        }

        /// <summary>
        /// Text fields get no bounds and no focus handler. Each keystroke writes the string
        /// straight to the model property named by the tag.
        /// </summary>
        public void AddTextInput(string labelContent, string modelPropertyName, string defaultValue)
        {
            var row = GetRowLinearLayout();
            var label = GetLabel(labelContent);

            var input = new EditText(ContextHolder.FormsContext)
            {
                Tag = modelPropertyName,
                InputType = InputTypes.ClassText,
                Text = defaultValue,
                TextAlignment = TextAlignment.Center,
                Gravity = GravityFlags.Center,
                LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1),
                ImeOptions = ImeAction.Done,
            };
            input.SetBackgroundColor(Color.Transparent);

            // Limit to single line
            input.SetMaxLines(1);

            input.TextChanged += EditText_TextChanged;

            row.AddView(label);
            row.AddView(input);

            _addedViews.Add(modelPropertyName, input);

            _layout.AddView(row);
        }

        /// <inheritdoc />
        public Task<bool> ShowAsync()
        {
            // The task is returned at once and the dialog is built on the UI thread. Every closing
            // handler empties the ScrollView, so showing this instance again shows an empty form.
            ContextHolder.FormsContext?.RunOnUiThread(() =>
            {
                var dialog = new AlertDialog.Builder(ContextHolder.FormsContext);
                dialog.SetTitle(Title);
                dialog.SetMessage(Content);
                dialog.SetPositiveButton("Ok", OnOkClick);
                dialog.SetNegativeButton(CancelButtonText, OnCancelClick);
                dialog.SetView(_layoutRoot);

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
                    _inputCompletion.SetResult(false);
                }
            });

            return _inputCompletion.Task;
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

        private LinearLayout GetRowLinearLayout()
        {
            var linearLayout = new LinearLayout(ContextHolder.FormsContext)
            {
                Orientation = Orientation.Horizontal
            };
            linearLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            linearLayout.SetPadding(0, 6, 0, 6);
            return linearLayout;
        }

        private TextView GetLabel(string labelName)
        {
            var label = new TextView(ContextHolder.FormsContext)
            {
                Text = labelName,
            };
            label.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1);
            return label;
        }

        /// <summary>
        /// Runs on every text change, including changes made in code. The Tag set at creation is
        /// the model property name that reflection writes to.
        /// </summary>
        private void EditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editText = sender as EditText;
            var tag = editText.Tag.ToString();

            if (editText.InputType == InputTypes.ClassText)
            {
                // Unhooking stops the model's change notice from rewriting this same field while
                // the user types.
                _model.PropertyChanged -= Model_PropertyChanged;
                _modelType?.GetProperty(tag).SetValue(Model, editText.Text);
                _model.PropertyChanged += Model_PropertyChanged;
            }

            if (editText.InputType == InputTypes.ClassNumber)
            {
                // Empty text is read as "1" and stores 1. Text that fails to parse, such as a
                // number beyond int range, makes TryParse set 0.
                var number = 1;
                int.TryParse(string.IsNullOrEmpty(editText.Text) ? number.ToString() : editText.Text, out number);
                if (_maxValues.ContainsKey(tag) && _minValues.ContainsKey(tag))
                {
                    // Clamping and the update callback run only when both a minimum and a maximum
                    // are set. Otherwise the raw number is stored and the callback is skipped.
                    if(_maxValues[tag].HasValue && _minValues[tag].HasValue)
                    {
                        // Example with bounds 1 to 10: typing 25 rewrites the field to 10 at once.
                        // That re-enters this handler with 10, which is then stored.
                        if (number > _maxValues[tag].Value)
                        {
                            number = _maxValues[tag].Value;
                            editText.Text = number.ToString();
                        }

                        // A value below the minimum is stored as the minimum. While the field has
                        // focus, its text is left as typed so the user can keep typing. For
                        // example, with bounds 10 to 99, typing 5 on the way to 55 stores 10 but
                        // still shows 5.
                        if (number < _minValues[tag].Value)
                        {
                            number = _minValues[tag].Value;
                            if (!editText.HasFocus)
                                editText.Text = number.ToString();
                        }

                        if (_onUpdateActions.ContainsKey(tag))
                        {
                            // The callback receives the clamped number, not the typed one.
                            _onUpdateActions[tag](number);
                        }
                    }
                }

                _model.PropertyChanged -= Model_PropertyChanged;
                // The value is a boxed int, so SetValue only succeeds on an int property.
                _modelType?.GetProperty(tag).SetValue(Model, number);
                _model.PropertyChanged += Model_PropertyChanged;
            }
        }

        /// <summary>
        /// On losing focus, an empty field or one that differs from the model is refilled from the
        /// model, so the number shown matches what was stored.
        /// </summary>
        private void EditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // With bounds 10 to 99, leaving a field that shows 5 finds 10 in the model and shows
            // 10 again.
            if (!e.HasFocus)
            {
                var editText = sender as EditText;
                var tag = editText.Tag.ToString();
                var defaultValue = _modelType?.GetProperty(tag).GetValue(Model);
                if (string.IsNullOrEmpty(editText.Text) || editText.Text != defaultValue?.ToString())
                {
                    editText.Text = defaultValue.ToString();
                }
            }
        }

        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Without a prior touch, selections from SetSelection or layout are ignored.
            if (_hasUserClicked)
            {
                var modelValue = 1;
                var spinner = sender as Spinner;

                // A selected entry that is not an integer stores 0, the value TryParse sets on
                // failure.
                int.TryParse((string)spinner.SelectedItem, out modelValue);

                _modelType?.GetProperty(spinner.Tag.ToString()).SetValue(Model, modelValue);

                // Cleared so the next write again needs a touch.
                _hasUserClicked = false;
            }
        }

        private void Spinner_Touch(object sender, View.TouchEventArgs e)
        {
            var action = e.Event.Action;
            // Only the Down action counts. PerformClick opens the list the way a normal tap would.
            if (action == MotionEventActions.Down)
            {
                _hasUserClicked = true;
                (sender as Spinner)?.PerformClick();
            }
        }

        /// <summary>
        /// Only EditText fields are refreshed from the model; spinners keep their selection.
        /// TextChanged is unhooked so the refresh does not write the same value back to the model.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_addedViews.ContainsKey(e.PropertyName))
            {
                var editText = _addedViews[e.PropertyName] as EditText;
                if (editText != null)
                {
                    editText.TextChanged -= EditText_TextChanged;
                    editText.Text = _modelType?.GetProperty(e.PropertyName).GetValue(Model).ToString();
                    editText.TextChanged += EditText_TextChanged;
                }
            }
        }

        /// <summary>
        /// Ok is the only path that yields true. The dismiss that follows a button click repeats
        /// the cleanup but finds the task completed and keeps the result.
        /// </summary>
        private void OnOkClick(object sender, DialogClickEventArgs e)
        {
            if (_model != null)
                _model.PropertyChanged -= Model_PropertyChanged;

            (_customView as IDisposable)?.Dispose();
            // Clearing the root detaches the form from the dialog. The model keeps the values
            // written during editing.
            _layoutRoot.RemoveAllViews();

            if (!_inputCompletion.Task.IsCompleted)
            {
                _inputCompletion.SetResult(true);
            }
        }

        private void OnCancelClick(object sender, DialogClickEventArgs e)
        {
            if (_model != null)
                _model.PropertyChanged -= Model_PropertyChanged;

            (_customView as IDisposable)?.Dispose();
            _layoutRoot.RemoveAllViews();

            if (!_inputCompletion.Task.IsCompleted)
            {
                _inputCompletion.SetResult(false);
            }
        }

        public void OnDismiss(global::Android.Content.IDialogInterface dialog)
        {
            if (_model != null)
                _model.PropertyChanged -= Model_PropertyChanged;

            (_customView as IDisposable)?.Dispose();
            _layoutRoot.RemoveAllViews();

            if (!_inputCompletion.Task.IsCompleted)
            {
                _inputCompletion.SetResult(false);
            }
        }
    }
}
