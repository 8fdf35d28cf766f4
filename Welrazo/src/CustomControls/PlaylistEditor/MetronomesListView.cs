/*
 * Turns each element of ItemsSource into a row built from ItemTemplate and stacks the rows in a
 * StackLayout that this ScrollView holds as its content. Every row is rebuilt when ItemsSource is
 * replaced, when ItemTemplate changes, or when the bound collection raises CollectionChanged.
 * After each rebuild, drag and drop recognizers are reattached according to
 * IsInReorderingItemsMode, and ItemsRenderedCommand receives the list. A drag stores the row's
 * item in _draggedItem, and the drop handler reads and clears it. Setting SelectedItem scrolls
 * that item's row to the start of the view, but only when auto scrolling is enabled.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Welrazo.CustomControls.PlaylistEditor
{
    /// <summary>
    /// A scrolling stack of playlist metronomes built from ItemTemplate. The rows raise the tap
    /// commands themselves through ItemTappedCommand and ItemLongTappedCommand; in reordering mode
    /// a row can be dragged onto another, which moves it there in ItemsSource.
    /// </summary>
    public class MetronomesListView : ScrollView
    {
        #region Bindable properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList),
            typeof(MetronomesListView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate),
            typeof(MetronomesListView), null, propertyChanged: (b, o, n) => ((MetronomesListView)b).RenderItems());

        /// <summary>
        /// SelectedItem is two-way, and every change runs ScrollToSelectedItem. Turning
        /// IsAutoScrollingToSelectedItemEnabled on later does not scroll to an item that is already
        /// selected.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object),
            typeof(MetronomesListView), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((MetronomesListView)b).ScrollToSelectedItem());

        public static readonly BindableProperty IsAutoScrollingToSelectedItemEnabledProperty = BindableProperty.Create(nameof(IsAutoScrollingToSelectedItemEnabled),
            typeof(bool), typeof(MetronomesListView), false);

        /// <summary>
        /// Toggling the mode adds or removes the drag and drop recognizers on the rows that already
        /// exist, without rebuilding them.
        /// </summary>
        public static readonly BindableProperty IsInReorderingItemsModeProperty = BindableProperty.Create(nameof(IsInReorderingItemsMode), typeof(bool),
            typeof(MetronomesListView), false, propertyChanged: (b, o, n) => ((MetronomesListView)b).RefreshReorderingGestures());

        public static readonly BindableProperty ItemsRenderedCommandProperty = BindableProperty.Create(nameof(ItemsRenderedCommand), typeof(ICommand),
            typeof(MetronomesListView));

        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand),
            typeof(MetronomesListView));

        public static readonly BindableProperty ItemLongTappedCommandProperty = BindableProperty.Create(nameof(ItemLongTappedCommand), typeof(ICommand),
            typeof(MetronomesListView));

        public static readonly BindableProperty ItemsReorderedCommandProperty = BindableProperty.Create(nameof(ItemsReorderedCommand), typeof(ICommand),
            typeof(MetronomesListView));

        #endregion

        #region Properties

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsAutoScrollingToSelectedItemEnabled
        {
            get => (bool)GetValue(IsAutoScrollingToSelectedItemEnabledProperty);
            set => SetValue(IsAutoScrollingToSelectedItemEnabledProperty, value);
        }

        public bool IsInReorderingItemsMode
        {
            get => (bool)GetValue(IsInReorderingItemsModeProperty);
            set => SetValue(IsInReorderingItemsModeProperty, value);
        }

        public ICommand ItemsRenderedCommand
        {
            get => (ICommand)GetValue(ItemsRenderedCommandProperty);
            set => SetValue(ItemsRenderedCommandProperty, value);
        }

        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public ICommand ItemLongTappedCommand
        {
            get => (ICommand)GetValue(ItemLongTappedCommandProperty);
            set => SetValue(ItemLongTappedCommandProperty, value);
        }

        /// <summary>
        /// Runs with the moved item after a drag and drop has moved it in ItemsSource.
        /// </summary>
        public ICommand ItemsReorderedCommand
        {
            get => (ICommand)GetValue(ItemsReorderedCommandProperty);
            set => SetValue(ItemsReorderedCommandProperty, value);
        }

        #endregion

        /// <summary>
        /// Holds one child view per ItemsSource element, in the same order, because RenderItems
        /// adds them while walking the list.
        /// </summary>
        private readonly StackLayout _itemsLayout;
        /// <summary>
        /// Set when a row's drag starts and cleared by the next drop, so a drop is ignored unless a
        /// drag from this control came first.
        /// </summary>
        private object _draggedItem;

        public MetronomesListView()
        {
            _itemsLayout = new StackLayout { Spacing = 0 };
            Content = _itemsLayout;
        }

        #region Methods

        /// <summary>
        /// The handler is detached from the previous collection so that it no longer rebuilds this
        /// view. A list that does not implement INotifyCollectionChanged is still rendered once,
        /// but later edits to it are not picked up.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = (MetronomesListView)bindable;

            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= listView.ItemsSource_CollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += listView.ItemsSource_CollectionChanged;
            }

            listView.RenderItems();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The whole list is rebuilt on the main thread, whichever thread raised the event. A
            // remove followed by an insert therefore queues two full rebuilds.
            Device.BeginInvokeOnMainThread(RenderItems);
        }

        /// <summary>
        /// Rebuilds every row from the template; each row is bound to its item.
        /// </summary>
        private void RenderItems()
        {
            // The old rows are cleared before the null check, so a null ItemsSource or
            // ItemTemplate leaves the view empty. In that case ItemsRenderedCommand does not run.
            _itemsLayout.Children.Clear();

            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                // The template may produce a bare View or a ViewCell, and a ViewCell contributes
                // its inner View.
                var view = content as View ?? (content as ViewCell)?.View;
                view.BindingContext = item;
                _itemsLayout.Children.Add(view);
            }

            // The rows are new views, so the reordering recognizers have to be attached again
            // after every rebuild.
            RefreshReorderingGestures();
            ItemsRenderedCommand?.Execute(ItemsSource);
        }

        private void RefreshReorderingGestures()
        {
            foreach (var view in _itemsLayout.Children)
            {
                // Only drag and drop recognizers are removed, so the tap recognizers that the row
                // templates add stay in place. Copying the matches with ToList lets the loop
                // remove them from the collection it was filtering.
                foreach (var gesture in view.GestureRecognizers.Where(g => g is DragGestureRecognizer || g is DropGestureRecognizer).ToList())
                {
                    view.GestureRecognizers.Remove(gesture);
                }

                if (IsInReorderingItemsMode)
                {
                    var drag = new DragGestureRecognizer();
                    // The handlers read BindingContext when the gesture happens, not when the
                    // recognizer is attached.
                    drag.DragStarting += (s, e) => _draggedItem = view.BindingContext;
                    view.GestureRecognizers.Add(drag);

                    var drop = new DropGestureRecognizer();
                    drop.Drop += (s, e) => MoveDraggedItemTo(view.BindingContext);
                    view.GestureRecognizers.Add(drop);
                }
            }
        }

        private void MoveDraggedItemTo(object targetItem)
        {
            var draggedItem = _draggedItem;
            _draggedItem = null;

            // Dropping a row onto itself, or a drop with no recorded drag, changes nothing.
            if (draggedItem == null || draggedItem == targetItem || ItemsSource == null)
            {
                return;
            }

            // The target index is taken before the removal. Example: in [A,B,C,D], dragging A onto
            // C gives index 2, and removing A leaves [B,C,D], so A ends up after C as [B,C,A,D].
            // Dragging D onto B gives index 1, which yields [A,D,B,C], so D ends up before B.
            var targetIndex = ItemsSource.IndexOf(targetItem);
            ItemsSource.Remove(draggedItem);
            ItemsSource.Insert(targetIndex, draggedItem);
            ItemsReorderedCommand?.Execute(draggedItem);
        }

        private async void ScrollToSelectedItem()
        {
            if (!IsAutoScrollingToSelectedItemEnabled || SelectedItem == null)
            {
                return;
            }

            // The row is found by reference equality with its BindingContext. An item that has no
            // row yet, for example before rendering has run, causes no scroll.
            var selectedView = _itemsLayout.Children.FirstOrDefault(v => v.BindingContext == SelectedItem);
            if (selectedView != null)
            {
                await ScrollToAsync(selectedView, ScrollToPosition.Start, true);
            }
        }

        #endregion
    }
}
