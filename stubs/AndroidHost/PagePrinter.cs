// The start program's page printer: reads the visible Xamarin.Forms page (with the dialogs and
// notifications the Android stand-in keeps on top) as lines of text, and taps, types into or
// slides what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.StandIn;
using Xamarin.Forms;

namespace AndroidHost
{
    internal sealed class PagePrinter
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<(string Text, string Line, Action Tap)> _taps = new List<(string, string, Action)>();
        private readonly List<(string Text, string Line, Action<double> Slide)> _slides = new List<(string, string, Action<double>)>();
        private readonly List<Action<string>> _entries = new List<Action<string>>();
        private readonly HashSet<Action> _entryTaps = new HashSet<Action>();
        // The long press of a tap's target (a tap plane's or the tempo wheel's), by the tap's index.
        private readonly Dictionary<int, Action> _holds = new Dictionary<int, Action>();
        // False while the view read lies in a disabled layout: it is printed disabled, and its taps,
        // slides and typing do nothing.
        private bool _enabled = true;
        private Action<string> _focusedEntry;
        // While a dialog of the stand-in is open only the taps before this count (its buttons and
        // the notifications) are reached, and no slider; the open AnimatedDialogBase on top has the
        // taps from Start to End and the sliders from SlideStart to SlideEnd.
        private int _reachableTaps = int.MaxValue;
        private int _reachableSlides = int.MaxValue;
        private (int Start, int End, int SlideStart, int SlideEnd) _topDialog;
        private static View _openPicker;
        private static InputView _focusedInput;

        /// <summary>
        /// The page's lines: title, labels, entries, buttons, list rows.
        /// </summary>
        public string Text => _text.ToString();

        /// <summary>
        /// Writes the screen: dialogs and notifications on top, then the page.
        /// </summary>
        public static bool Print()
        {
            var printer = Read();
            Console.WriteLine("----");
            lock (Host.ShownDialogs)
            {
                foreach (var dialog in Host.ShownDialogs)
                {
                    dialog.Print();
                }
            }
            lock (Host.ShownNotifications)
            {
                foreach (var notification in Host.ShownNotifications)
                {
                    notification.Value.Print(notification.Key);
                }
            }
            Console.Write(printer.Text);
            return true;
        }

        public static PagePrinter Read()
        {
            var printer = new PagePrinter();
            lock (Host.ShownDialogs)
            {
                foreach (var dialog in Host.ShownDialogs.OfType<Android.App.AlertDialog>().Reverse())
                {
                    foreach (var which in new[] { -1, -2, -3 })
                    {
                        var button = dialog.GetButton(which);
                        if (button != null)
                        {
                            printer._taps.Add((button.Text, button.Text, () => button.PerformClick()));
                        }
                    }
                    var editText = FindEditText(dialog.View);
                    if (editText != null)
                    {
                        printer._focusedEntry = printer._focusedEntry ?? (text => editText.Text = text);
                    }
                }
            }
            lock (Host.ShownNotifications)
            {
                foreach (var notification in Host.ShownNotifications.Values)
                {
                    foreach (var action in notification.Actions)
                    {
                        printer._taps.Add((action.Title, action.Title, () => action.ActionIntent.Send()));
                    }
                    if (notification.ContentIntent != null)
                    {
                        printer._taps.Add((notification.Title, notification.Title, () => notification.ContentIntent.Send()));
                    }
                }
            }
            lock (Host.ShownDialogs)
            {
                if (Host.ShownDialogs.Count > 0)
                {
                    // A dialog is modal: a touch reaches no page under it.
                    printer._reachableTaps = printer._taps.Count;
                    printer._reachableSlides = 0;
                }
            }
            var mainPage = Application.Current?.MainPage;
            if (mainPage != null)
            {
                printer.ReadPage(mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage);
            }
            if (Xamarin.Forms.Forms.Context is Android.App.Activity activity)
            {
                printer.ReadOverlays(activity.Window.DecorView.FindViewById(Android.Resource.Id.Content));
            }
            return printer;
        }

        /// <summary>
        /// Taps what shows the text, "TEXT #N" the Nth of those. Those that show exactly it (case
        /// aside) count, else those whose line contains it; as a touch reaches what is on top, the
        /// topmost dialog's count first, then the rest as printed, and nothing under an alert
        /// dialog. A tap off the focused entry unfocuses it, as Android does.
        /// </summary>
        public bool Tap(string text)
        {
            var target = Find(_taps, _reachableTaps, _topDialog.Start, _topDialog.End, text);
            if (target == null)
            {
                Console.WriteLine("[nothing to tap] " + text);
                return false;
            }
            if (!_entryTaps.Contains(target))
            {
                Unfocus();
            }
            target();
            return true;
        }

        /// <summary>
        /// A long press on what a tap finds; only tap planes and the tempo wheel take one.
        /// </summary>
        public bool Hold(string text)
        {
            var holds = _taps.Select((t, i) => (t.Text, t.Line, _holds.TryGetValue(i, out var hold) ? hold : null)).ToList();
            var target = Find(holds, _reachableTaps, _topDialog.Start, _topDialog.End, text);
            if (target == null)
            {
                Console.WriteLine("[nothing to hold] " + text);
                return false;
            }
            Unfocus();
            target();
            return true;
        }

        /// <summary>
        /// Moves the slider found as a tap's target is ("TEXT VALUE") to the value, kept within its
        /// range as a drag keeps it.
        /// </summary>
        public bool Slide(string textAndValue)
        {
            var space = textAndValue.LastIndexOf(' ');
            var text = space < 0 ? string.Empty : textAndValue.Substring(0, space);
            var target = Find(_slides, _reachableSlides, _topDialog.SlideStart, _topDialog.SlideEnd, text);
            if (target == null)
            {
                Console.WriteLine("[nothing to slide] " + text);
                return false;
            }
            target(double.Parse(textAndValue.Substring(space + 1), CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Types into the focused entry (a dialog's, else the one tapped), else into the first
        /// enabled one, which then takes the focus as a tap gives it.
        /// </summary>
        public bool Type(string text)
        {
            var entry = _focusedEntry ?? _entries.FirstOrDefault();
            if (entry == null)
            {
                Console.WriteLine("[no entry]");
                return false;
            }
            entry(text);
            return true;
        }

        /// <summary>
        /// The Enter key on a focused entry: as Android's entry does on its Done action, the entry
        /// gives up the focus and sends Completed; false when no entry has the focus.
        /// </summary>
        public static bool Complete()
        {
            if (!(_focusedInput is Entry entry))
            {
                return false;
            }
            Unfocus();
            ((IEntryController)entry).SendCompleted();
            return true;
        }

        /// <summary>
        /// The target a tap or slide reaches (see Tap): of the first reachable ones, those from
        /// topStart to topEnd first.
        /// </summary>
        private static T Find<T>(List<(string Text, string Line, T Action)> targets, int reachable, int topStart, int topEnd, string text) where T : class
        {
            var number = 1;
            var hash = text.LastIndexOf(" #", StringComparison.Ordinal);
            if (hash >= 0 && int.TryParse(text.Substring(hash + 2), out var nth))
            {
                number = nth;
                text = text.Substring(0, hash);
            }
            var ordered = targets.Take(reachable).Select((t, i) => (t, i))
                .OrderBy(x => x.i >= topStart && x.i < topEnd ? 0 : 1).Select(x => x.t).ToList();
            var matches = ordered.Where(t => string.Equals(t.Text?.Trim(), text, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
            {
                matches = ordered.Where(t => t.Line?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            return matches.ElementAtOrDefault(number - 1).Action;
        }

        /// <summary>
        /// The entry takes the focus (the one that had it loses it), as the platform's entry sets
        /// IsFocused: its Focused, and the other's Unfocused, handlers run.
        /// </summary>
        private static void Focus(InputView input)
        {
            if (_focusedInput != input)
            {
                Unfocus();
                _focusedInput = input;
                ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
        }

        private static void Unfocus()
        {
            var input = _focusedInput;
            _focusedInput = null;
            ((IElementController)input)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        private static Android.Widget.EditText FindEditText(Android.Views.View view)
        {
            if (view is Android.Widget.EditText editText)
            {
                return editText;
            }
            var group = view as Android.Views.ViewGroup;
            for (var i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = FindEditText(group.GetChildAt(i));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void ReadPage(Page page)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    AddTap("[menu] ", masterDetail.Master.Title, () => masterDetail.IsPresented = !masterDetail.IsPresented);
                    ReadPage(masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail);
                    return;
                case FlyoutPage flyout:
                    AddTap("[menu] ", flyout.Flyout.Title, () => flyout.IsPresented = !flyout.IsPresented);
                    ReadPage(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                    return;
                case NavigationPage navigation:
                    ReadPage(navigation.CurrentPage);
                    return;
                case TabbedPage tabbed:
                    foreach (var tab in tabbed.Children)
                    {
                        AddTap(tab == tabbed.CurrentPage ? "[tab *] " : "[tab] ", tab.Title, () => tabbed.CurrentPage = tab);
                    }
                    ReadPage(tabbed.CurrentPage);
                    return;
            }
            _enabled = true;
            _text.AppendLine("[page] " + page.Title);
            foreach (var item in page.ToolbarItems)
            {
                AddTap("[toolbar] ", string.IsNullOrEmpty(item.Text) ? (item.IconImageSource as FileImageSource)?.File : item.Text, ((IMenuItemController)item).Activate);
            }
            if (page is ContentPage contentPage)
            {
                ReadView(contentPage.Content, "  ");
            }
        }

        private void ReadView(View view, string indent)
        {
            if (view == null || !view.IsVisible || IsMovedOffScreen(view))
            {
                return;
            }
            _enabled = IsEnabledWithParents(view);
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            switch (view)
            {
                case Button button:
                    // A FormattedTextButton shows its formatted text in place of Text.
                    var buttonText = string.IsNullOrEmpty(button.Text) ? (button as Shared.CustomRenderers.FormattedTextButton)?.FormattedText?.ToString() : button.Text;
                    AddTap(indent + "[button] ", string.IsNullOrEmpty(buttonText) ? (button.ImageSource as FileImageSource)?.File : buttonText, () => ((IButtonController)button).SendClicked());
                    return;
                case ImageButton imageButton:
                    AddTap(indent + "[image button] ", (imageButton.Source as FileImageSource)?.File, () => ((IButtonController)imageButton).SendClicked());
                    return;
                case Label label:
                    var labelText = label.Text ?? label.FormattedText?.ToString();
                    if (tap != null)
                    {
                        AddTap(indent + "[label] ", labelText, () => tap.SendTapped(label));
                    }
                    else if (!string.IsNullOrEmpty(labelText))
                    {
                        _text.AppendLine(indent + labelText);
                    }
                    return;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    var input = (InputView)view;
                    // Tapping an entry (by its text or placeholder) focuses it: the next `type` goes to it.
                    Action focus = () => Focus(input);
                    _entryTaps.Add(focus);
                    AddTap(indent + "[entry] ", input.Text + (string.IsNullOrEmpty(input.Text) ? "(" + input.Placeholder + ")" : string.Empty), focus);
                    if (!_enabled)
                    {
                        // A disabled entry takes no typing.
                        return;
                    }
                    Action<string> type = text =>
                    {
                        Focus(input);
                        input.Text = text;
                    };
                    _entries.Add(type);
                    if (input == _focusedInput && _focusedEntry == null)
                    {
                        _focusedEntry = type;
                    }
                    return;
                case ListView list:
                    ReadRows(list, indent);
                    return;
                case ItemsView items:
                    ReadItems(items, indent);
                    return;
                case Switch toggle:
                    var toggleName = ((IElementController)toggle.Parent)?.LogicalChildren.OfType<Label>().FirstOrDefault()?.Text;
                    AddTap(indent + "[switch] ", toggleName + ": " + (toggle.IsToggled ? "on" : "off"), () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case Picker picker:
                    // Tapping the picker opens it: its items are shown under it until one is tapped.
                    // Without a title it is named by the label just before it.
                    var pickerTitle = picker.Title ?? LabelBefore(picker);
                    AddTap(indent + "[picker] ", pickerTitle + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : string.Empty), () => _openPicker = picker);
                    for (var i = 0; _openPicker == picker && i < picker.Items.Count; i++)
                    {
                        var index = i;
                        AddTap(indent + "  [item] ", picker.Items[i], () =>
                        {
                            _openPicker = null;
                            picker.SelectedIndex = index;
                        });
                    }
                    return;
                case Shared.CustomRenderers.DropdownList dropdown:
                    ReadChoices(dropdown, dropdown.ItemsSource, dropdown.SelectedItem, item => dropdown.SelectedItem = item, indent);
                    return;
                case Shared.CustomRenderers.DiscreteSlider slider:
                    ReadChoices(slider, slider.ItemsSource, slider.SelectedItem, item => slider.SelectedItem = item, indent);
                    return;
                case Shared.CustomRenderers.Slider slider:
                    // Named by the label just before it, as a list of choices is.
                    var sliderText = LabelBefore(slider) + ": " + slider.Value.ToString(CultureInfo.InvariantCulture);
                    var sliderLine = Marked(indent + "[slider] ") + sliderText;
                    _text.AppendLine(sliderLine);
                    _slides.Add((sliderText, sliderLine, !_enabled ? (Action<double>)(value => { }) : value =>
                    {
                        // The finger lifts: the renderer hands the value chosen to the slider's
                        // command (a binding may have set Value again by then).
                        var chosen = Math.Max(slider.Minimum, Math.Min(slider.Maximum, value));
                        slider.Value = chosen;
                        if (slider.TappedCommand?.CanExecute(chosen) == true)
                        {
                            slider.TappedCommand.Execute(chosen);
                        }
                    }));
                    return;
                case Shared.CustomRenderers.WheelPicker wheel:
                    // Printed as a slider is; a tap on it does nothing, a long press runs its handlers.
                    AddTap(indent + "[wheel] ", LabelBefore(wheel) + ": " + wheel.SelectedItem, () => { });
                    AddHold(wheel.InvokeOnLongTapped);
                    return;
            }
            var nativeView = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(view) != null
                ? (Xamarin.Forms.Platform.Android.Platform.GetRenderer(view)?.View as Android.Views.ViewGroup)?.GetChildAt(0)
                : null;
            if (nativeView?.HasOnClickListeners == true)
            {
                // A view drawn by its own renderer (a video surface) is tapped on its native view.
                AddTap(indent + "[view] ", view.GetType().Name, () => nativeView.PerformClick());
                return;
            }
            var invokeOnTapped = view.GetType().GetMethod("InvokeOnTapped");
            if (invokeOnTapped != null)
            {
                // A tap plane (its renderer calls InvokeOnTapped) is named by its row's texts.
                AddTap(indent + "[tap] ", string.Join(" | ", Texts(view.Parent as View, true)), () => invokeOnTapped.Invoke(view, new[] { view.BindingContext }));
                var invokeOnLongTapped = view.GetType().GetMethod("InvokeOnLongTapped");
                if (invokeOnLongTapped != null)
                {
                    AddHold(() => invokeOnLongTapped.Invoke(view, new[] { view.BindingContext }));
                }
                return;
            }
            if (tap != null)
            {
                var text = string.Join(" | ", Texts(view));
                // A frame showing an image alone (the app's image button) is named by the image's file.
                var image = ((view as Frame)?.Content as Image)?.Source as FileImageSource;
                AddTap(indent + "[tap] ", text.Length > 0 ? text : view.AutomationId ?? image?.File ?? view.GetType().Name, () => tap.SendTapped(view));
                ReadButtons(view, indent + "  ");
                return;
            }
            var start = (Taps: _taps.Count, Slides: _slides.Count);
            foreach (var child in ((IElementController)view).LogicalChildren.OfType<View>())
            {
                ReadView(child, indent);
            }
            // An open dialog read after the others (raised, or inside one) is drawn on top.
            if (view is FormsHelper.Controls.AnimatedDialogBase dialog && dialog.IsOpened && _topDialog.Start <= start.Taps)
            {
                _topDialog = (start.Taps, _taps.Count, start.Slides, _slides.Count);
            }
        }

        /// <summary>
        /// A list of choices (the app's dropdown and discrete slider) reads as a picker: tapping it
        /// shows its items under it until one is tapped.
        /// </summary>
        private void ReadChoices(View view, System.Collections.IList items, object selected, Action<object> select, string indent)
        {
            AddTap(indent + "[picker] ", LabelBefore(view) + ": " + selected, () => _openPicker = view);
            foreach (var item in _openPicker == view && items != null ? items.Cast<object>() : Enumerable.Empty<object>())
            {
                AddTap(indent + "  [item] ", item?.ToString(), () =>
                {
                    _openPicker = null;
                    select(item);
                });
            }
        }

        /// <summary>
        /// Forms views the app lays over the page in the activity's content frame (the ad
        /// banner), as their renderers hold them.
        /// </summary>
        private void ReadOverlays(Android.Views.View view)
        {
            if (view is Xamarin.Forms.Platform.Android.IVisualElementRenderer renderer && renderer.Element is View element)
            {
                _text.AppendLine("[overlay]");
                ReadView(element, "  ");
                return;
            }
            var group = view as Android.Views.ViewGroup;
            for (var i = 0; group != null && i < group.ChildCount; i++)
            {
                ReadOverlays(group.GetChildAt(i));
            }
        }

        /// <summary>
        /// A CollectionView or CarouselView: each item drawn from its template, as Android's
        /// renderer realizes them.
        /// </summary>
        private void ReadItems(ItemsView items, string indent)
        {
            foreach (var item in items.ItemsSource ?? new object[0])
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                if (template?.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    view.Parent = items;
                    ReadView(view, indent + "  ");
                }
            }
        }

        private void ReadRows(ListView list, string indent)
        {
            var groups = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var groupCount = list.IsGroupingEnabled ? groups.Count : 1;
            for (var g = 0; g < groupCount; g++)
            {
                var rows = list.IsGroupingEnabled ? groups.GetGroup(g) : groups;
                for (var i = 0; i < rows.Count; i++)
                {
                    var cell = rows[i];
                    _enabled = IsEnabledWithParents(list);
                    var groupIndex = list.IsGroupingEnabled ? g : 0;
                    var inGroupIndex = i;
                    var rowText = cell is TextCell textCell
                        ? string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)))
                        : string.Join(" | ", Texts((cell as ViewCell)?.View));
                    AddTap(indent + "[row] ", rowText, () => list.NotifyRowTapped(groupIndex, inGroupIndex, cell));
                    foreach (var menuItem in cell.ContextActions)
                    {
                        AddTap(indent + "  [menu item] ", menuItem.Text, ((IMenuItemController)menuItem).Activate);
                    }
                    if (cell is ViewCell viewCell)
                    {
                        ReadButtons(viewCell.View, indent + "  ");
                    }
                }
            }
        }

        private void ReadButtons(Element element, string indent)
        {
            foreach (var child in ((IElementController)element)?.LogicalChildren.OfType<View>() ?? Enumerable.Empty<View>())
            {
                if (child.IsVisible && (child is Button || child is ImageButton))
                {
                    ReadView(child, indent);
                }
                else if (child.IsVisible)
                {
                    ReadButtons(child, indent);
                }
            }
        }

        /// <summary>
        /// A view slid out of the page by its translation (a parked sliding dialog) is not seen.
        /// </summary>
        private static bool IsMovedOffScreen(View view)
        {
            if (view.TranslationX == 0 && view.TranslationY == 0)
            {
                return false;
            }
            // Android clips a view to its parent: one slid just past its parent's edge is not seen.
            if (view.Parent is VisualElement parent && parent.Width > 0
                && (view.Y + view.TranslationY >= parent.Height || view.X + view.TranslationX >= parent.Width))
            {
                return true;
            }
            double x = 0, y = 0;
            Element element = view;
            while (element is VisualElement visual && !(element is Page))
            {
                x += visual.X + visual.TranslationX;
                y += visual.Y + visual.TranslationY;
                element = element.Parent;
            }
            var page = element as Page;
            return page != null && page.Width > 0
                && (x >= page.Width || x + view.Width <= 0 || y >= page.Height || y + view.Height <= 0);
        }

        private static IEnumerable<string> Texts(View view, bool withEntries = false)
        {
            if (view == null || !view.IsVisible)
            {
                return Enumerable.Empty<string>();
            }
            if (view is Label label)
            {
                var text = (label.Text ?? label.FormattedText?.ToString())?.Replace(Environment.NewLine, " ").Trim();
                return string.IsNullOrEmpty(text) ? Enumerable.Empty<string>() : new[] { text };
            }
            if (withEntries && view is InputView input)
            {
                return string.IsNullOrEmpty(input.Text) ? Enumerable.Empty<string>() : new[] { input.Text };
            }
            return ((IElementController)view).LogicalChildren.OfType<View>().SelectMany(child => Texts(child, withEntries));
        }

        /// <summary>
        /// The text of the label just before the view in its layout, which names it.
        /// </summary>
        private static string LabelBefore(View view)
        {
            var siblings = ((IElementController)view.Parent)?.LogicalChildren.ToList();
            return (siblings?.ElementAtOrDefault(siblings.IndexOf(view) - 1) as Label)?.Text;
        }

        /// <summary>
        /// A view inside a disabled layout takes no touches, as the layout's renderer keeps them.
        /// </summary>
        private static bool IsEnabledWithParents(Element element)
        {
            for (; element is VisualElement visual; element = element.Parent)
            {
                if (!visual.IsEnabled)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The kind printed for a view in a disabled layout (or disabled itself) says so.
        /// </summary>
        private string Marked(string prefix) => _enabled ? prefix : prefix.Substring(0, prefix.Length - 2) + ", disabled] ";

        private void AddTap(string prefix, string text, Action tap)
        {
            prefix = Marked(prefix);
            _text.AppendLine(prefix + text);
            _taps.Add((text, prefix + text, _enabled ? tap : () => { }));
        }

        /// <summary>
        /// The long press of the target added last.
        /// </summary>
        private void AddHold(Action hold)
        {
            _holds[_taps.Count - 1] = _enabled ? hold : () => { };
        }
    }
}
