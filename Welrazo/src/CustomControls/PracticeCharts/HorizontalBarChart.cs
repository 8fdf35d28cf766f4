/*
 * Displays each element of DataSource as a fixed-width column that holds a bar above a key label,
 * inside a horizontal ScrollView. A new data source rebuilds every column and then, on a later
 * main-thread pass, scrolls ClosestScrollableItem to the centre. Added items are inserted as new
 * columns, and any other collection change triggers a full rebuild. Every appearance property,
 * selection change, item value change and size change reapplies styling. Styling computes bar
 * heights from the current Height and key colours from each column's index relative to
 * FurthestScrollableItem. Scroll events raise the end commands only when the view reaches an edge
 * that it was not at before.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.ViewModels.PracticeCharts;
using Xamarin.Forms;

namespace Welrazo.CustomControls.PracticeCharts
{
    /// <summary>
    /// A horizontally scrolled row of vertical bars, one column per value, with the value's key
    /// under each bar. Bar heights follow the values' ScaledValue (1 fills the column). Columns
    /// after FurthestScrollableItem are unreachable: their keys use UnreachableKeyFontColor and
    /// they cannot be tapped.
    /// </summary>
    public class HorizontalBarChart : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// Every appearance property, and SelectedItem and FurthestScrollableItem too, restyles all
        /// columns on change through OnAppearanceChanged.
        /// </summary>
        public static readonly BindableProperty ColumnWidthProperty = BindableProperty.Create(nameof(ColumnWidth), typeof(double), typeof(HorizontalBarChart), 50d, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty BarWidthProperty = BindableProperty.Create(nameof(BarWidth), typeof(double), typeof(HorizontalBarChart), 15d, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty KeyfieldHeightProperty = BindableProperty.Create(nameof(KeyfieldHeight), typeof(double), typeof(HorizontalBarChart), 40d, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty BarCornerRadiusProperty = BindableProperty.Create(nameof(BarCornerRadius), typeof(double), typeof(HorizontalBarChart), 0d, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(HorizontalBarChart), Color.Default, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty KeysfieldColorProperty = BindableProperty.Create(nameof(KeysfieldColor), typeof(Color), typeof(HorizontalBarChart), Color.Default, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty KeyFontColorProperty = BindableProperty.Create(nameof(KeyFontColor), typeof(Color), typeof(HorizontalBarChart), Color.Default, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty UnreachableKeyFontColorProperty = BindableProperty.Create(nameof(UnreachableKeyFontColor), typeof(Color), typeof(HorizontalBarChart), Color.Default, propertyChanged: OnAppearanceChanged);
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IList<HorizontalBarChartValueViewModel>), typeof(HorizontalBarChart), null, propertyChanged: OnDataSourceChanged);
        public static readonly BindableProperty IsHidingViewsWhenDataSourceIsRenderingProperty = BindableProperty.Create(nameof(IsHidingViewsWhenDataSourceIsRendering), typeof(bool), typeof(HorizontalBarChart), false);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(HorizontalBarChartValueViewModel), typeof(HorizontalBarChart), null, BindingMode.TwoWay, propertyChanged: OnAppearanceChanged);
        /// <summary>
        /// Changing this value scrolls through OnClosestScrollableItemChanged instead of restyling
        /// the columns.
        /// </summary>
        public static readonly BindableProperty ClosestScrollableItemProperty = BindableProperty.Create(nameof(ClosestScrollableItem), typeof(HorizontalBarChartValueViewModel), typeof(HorizontalBarChart), null, propertyChanged: OnClosestScrollableItemChanged);
        public static readonly BindableProperty FurthestScrollableItemProperty = BindableProperty.Create(nameof(FurthestScrollableItem), typeof(HorizontalBarChartValueViewModel), typeof(HorizontalBarChart), null, propertyChanged: OnAppearanceChanged);
        /// <summary>
        /// Applies only to scrolls caused by changing ClosestScrollableItem. The scroll that
        /// follows a rebuild is never animated.
        /// </summary>
        public static readonly BindableProperty IsAutoScrollingAnimationEnabledProperty = BindableProperty.Create(nameof(IsAutoScrollingAnimationEnabled), typeof(bool), typeof(HorizontalBarChart), false);
        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(HorizontalBarChart));
        public static readonly BindableProperty ScrolledToLeftEndCommandProperty = BindableProperty.Create(nameof(ScrolledToLeftEndCommand), typeof(ICommand), typeof(HorizontalBarChart));
        public static readonly BindableProperty ScrolledToRightEndCommandProperty = BindableProperty.Create(nameof(ScrolledToRightEndCommand), typeof(ICommand), typeof(HorizontalBarChart));
        public static readonly BindableProperty DataSourceRenderedCommandProperty = BindableProperty.Create(nameof(DataSourceRenderedCommand), typeof(ICommand), typeof(HorizontalBarChart));

        public double ColumnWidth
        {
            get => (double)GetValue(ColumnWidthProperty);
            set => SetValue(ColumnWidthProperty, value);
        }

        public double BarWidth
        {
            get => (double)GetValue(BarWidthProperty);
            set => SetValue(BarWidthProperty, value);
        }

        public double KeyfieldHeight
        {
            get => (double)GetValue(KeyfieldHeightProperty);
            set => SetValue(KeyfieldHeightProperty, value);
        }

        public double BarCornerRadius
        {
            get => (double)GetValue(BarCornerRadiusProperty);
            set => SetValue(BarCornerRadiusProperty, value);
        }

        public Color BarColor
        {
            get => (Color)GetValue(BarColorProperty);
            set => SetValue(BarColorProperty, value);
        }

        public Color KeysfieldColor
        {
            get => (Color)GetValue(KeysfieldColorProperty);
            set => SetValue(KeysfieldColorProperty, value);
        }

        public Color KeyFontColor
        {
            get => (Color)GetValue(KeyFontColorProperty);
            set => SetValue(KeyFontColorProperty, value);
        }

        public Color UnreachableKeyFontColor
        {
            get => (Color)GetValue(UnreachableKeyFontColorProperty);
            set => SetValue(UnreachableKeyFontColorProperty, value);
        }

        public IList<HorizontalBarChartValueViewModel> DataSource
        {
            get => (IList<HorizontalBarChartValueViewModel>)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>
        /// When true, a new data source stays invisible until it is laid out and scrolled to
        /// ClosestScrollableItem.
        /// </summary>
        public bool IsHidingViewsWhenDataSourceIsRendering
        {
            get => (bool)GetValue(IsHidingViewsWhenDataSourceIsRenderingProperty);
            set => SetValue(IsHidingViewsWhenDataSourceIsRenderingProperty, value);
        }

        public HorizontalBarChartValueViewModel SelectedItem
        {
            get => (HorizontalBarChartValueViewModel)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// The column scrolled into the middle of the view after a data source is rendered and
        /// whenever this value changes.
        /// </summary>
        public HorizontalBarChartValueViewModel ClosestScrollableItem
        {
            get => (HorizontalBarChartValueViewModel)GetValue(ClosestScrollableItemProperty);
            set => SetValue(ClosestScrollableItemProperty, value);
        }

        public HorizontalBarChartValueViewModel FurthestScrollableItem
        {
            get => (HorizontalBarChartValueViewModel)GetValue(FurthestScrollableItemProperty);
            set => SetValue(FurthestScrollableItemProperty, value);
        }

        public bool IsAutoScrollingAnimationEnabled
        {
            get => (bool)GetValue(IsAutoScrollingAnimationEnabledProperty);
            set => SetValue(IsAutoScrollingAnimationEnabledProperty, value);
        }

        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public ICommand ScrolledToLeftEndCommand
        {
            get => (ICommand)GetValue(ScrolledToLeftEndCommandProperty);
            set => SetValue(ScrolledToLeftEndCommandProperty, value);
        }

        public ICommand ScrolledToRightEndCommand
        {
            get => (ICommand)GetValue(ScrolledToRightEndCommandProperty);
            set => SetValue(ScrolledToRightEndCommandProperty, value);
        }

        public ICommand DataSourceRenderedCommand
        {
            get => (ICommand)GetValue(DataSourceRenderedCommandProperty);
            set => SetValue(DataSourceRenderedCommandProperty, value);
        }

        #endregion

        /// <summary>
        /// Space kept free above the tallest bar. It is subtracted from the bar area and also used
        /// as the top margin of each bar.
        /// </summary>
        private const double BarTopMargin = 6d;

        private readonly ScrollView _scrollView;
        private readonly StackLayout _columnsLayout;
        /// <summary>
        /// Holds one entry per DataSource element, at the same index as its view in _columnsLayout,
        /// so an index in either collection identifies the same column.
        /// </summary>
        private readonly List<ChartColumn> _columns;
        /// <summary>
        /// Keeps the exact collection that was subscribed, so the handler can be detached from it
        /// later regardless of the oldValue passed in.
        /// </summary>
        private INotifyCollectionChanged _observedDataSource;
        /// <summary>
        /// Stays true from the start of a rebuild until its deferred scroll finishes. While it is
        /// true, scroll events and changes to ClosestScrollableItem are ignored.
        /// </summary>
        private bool _isRendering;
        /// <summary>
        /// The edge state seen on the previous scroll event. The end commands run only when an edge
        /// state changes from false to true.
        /// </summary>
        private bool _isAtLeftEnd;
        private bool _isAtRightEnd;

        public HorizontalBarChart()
        {
            _columns = new List<ChartColumn>();
            _columnsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0d };
            _scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = _columnsLayout
            };
            _scrollView.Scrolled += ScrollView_Scrolled;
            Content = _scrollView;
        }

        #region Rendering

        private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (HorizontalBarChart)bindable;

            if (chart._observedDataSource != null)
            {
                chart._observedDataSource.CollectionChanged -= chart.DataSource_CollectionChanged;
            }
            chart._observedDataSource = newValue as INotifyCollectionChanged;
            if (chart._observedDataSource != null)
            {
                chart._observedDataSource.CollectionChanged += chart.DataSource_CollectionChanged;
            }

            chart.RenderDataSource();
        }

        private void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                // The new items are inserted one after another from NewStartingIndex. Adding two
                // items at index 0 puts them at indices 0 and 1 and shifts the existing columns
                // right. Every column is then restyled, because reachability depends on the index.
                int index = e.NewStartingIndex;
                foreach (HorizontalBarChartValueViewModel item in e.NewItems)
                {
                    InsertColumn(index++, item);
                }
                ApplyColumnsStyle();
            }
            else
            {
                // Removes, moves, replaces and resets rebuild the whole chart, which also scrolls
                // to ClosestScrollableItem again.
                RenderDataSource();
            }
        }

        private void RenderDataSource()
        {
            // The old items are unsubscribed first, so that they no longer restyle columns after
            // the rebuild.
            foreach (var column in _columns)
            {
                column.Item.PropertyChanged -= Item_PropertyChanged;
            }
            _columns.Clear();
            _columnsLayout.Children.Clear();

            var dataSource = DataSource;
            if (dataSource == null)
            {
                // A null source leaves an empty chart. No scroll takes place and
                // DataSourceRenderedCommand does not run.
                return;
            }

            _isRendering = true;
            if (IsHidingViewsWhenDataSourceIsRendering)
            {
                _columnsLayout.Opacity = 0d;
            }

            for (int i = 0; i < dataSource.Count; i++)
            {
                InsertColumn(i, dataSource[i]);
            }
            ApplyColumnsStyle();

            // Scrolling waits for the new columns to be laid out.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // When ClosestScrollableItem is null or is not in the list, FindIndex returns -1
                // and no scroll happens. The columns are still shown and the command still runs.
                await ScrollToItem(ClosestScrollableItem, false);
                _columnsLayout.Opacity = 1d;
                _isRendering = false;
                DataSourceRenderedCommand?.Execute(null);
            });
        }

        private void InsertColumn(int index, HorizontalBarChartValueViewModel item)
        {
            var column = new ChartColumn(item);
            // The tap closes over the item rather than the index, so it stays correct after later
            // inserts shift the columns.
            column.Root.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ColumnTapped(item)) });
            item.PropertyChanged += Item_PropertyChanged;

            _columns.Insert(index, column);
            _columnsLayout.Children.Insert(index, column.Root);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HorizontalBarChartValueViewModel.ScaledValue)
                || e.PropertyName == nameof(HorizontalBarChartValueViewModel.ChartDisplayKey))
            {
                // Only the changed item's column is restyled, and the column is found by
                // reference.
                var column = _columns.FirstOrDefault(c => c.Item == sender);
                if (column != null)
                {
                    ApplyColumnStyle(column, _columns.IndexOf(column));
                }
            }
        }

        private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HorizontalBarChart)bindable).ApplyColumnsStyle();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Bar heights depend on Height, so they are recomputed whenever the control is given a
            // new size.
            ApplyColumnsStyle();
        }

        private void ApplyColumnsStyle()
        {
            for (int i = 0; i < _columns.Count; i++)
            {
                ApplyColumnStyle(_columns[i], i);
            }
        }

        private void ApplyColumnStyle(ChartColumn column, int index)
        {
            // With Height 200, KeyfieldHeight 40 and a margin of 6, the bar area is 154, so a
            // ScaledValue of 0.5 gives a bar 77 high. Before the first layout Height is -1, so the
            // bars stay at 0 until OnSizeAllocated runs.
            double barAreaHeight = Math.Max(0d, Height - KeyfieldHeight - BarTopMargin);
            bool isReachable = IsReachable(index);

            column.Root.WidthRequest = ColumnWidth;
            // Row 1 is the key row that ChartColumn creates with an Auto height. Here it receives
            // the fixed KeyfieldHeight.
            column.Root.RowDefinitions[1].Height = new GridLength(KeyfieldHeight);
            column.Bar.WidthRequest = BarWidth;
            column.Bar.HeightRequest = Math.Max(0d, column.Item.ScaledValue * barAreaHeight);
            column.Bar.CornerRadius = new CornerRadius(BarCornerRadius);
            column.Bar.Color = BarColor;
            column.Key.Text = column.Item.ChartDisplayKey;
            // The selected column's key is highlighted by filling its background with BarColor
            // instead of KeysfieldColor.
            column.Key.BackgroundColor = column.Item == SelectedItem ? BarColor : KeysfieldColor;
            column.Key.TextColor = isReachable ? KeyFontColor : UnreachableKeyFontColor;
        }

        private bool IsReachable(int index)
        {
            var furthestItem = FurthestScrollableItem;
            if (furthestItem == null)
            {
                return true;
            }

            int furthestIndex = _columns.FindIndex(c => c.Item == furthestItem);
            // When FurthestScrollableItem is null or missing, every column is reachable. If it
            // sits at index 5, columns 0 to 5 are reachable and column 6 onward are not.
            return furthestIndex < 0 || index <= furthestIndex;
        }

        #endregion

        #region Interaction

        private void ColumnTapped(HorizontalBarChartValueViewModel item)
        {
            int index = _columns.FindIndex(c => c.Item == item);
            // Taps on unreachable columns, and on items whose column is gone, do nothing.
            if (index < 0 || !IsReachable(index))
            {
                return;
            }

            // SelectedItem is set before the command runs, so the key highlight has already moved
            // by the time the command executes.
            SelectedItem = item;
            ItemTappedCommand?.Execute(item);
        }

        private static void OnClosestScrollableItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (HorizontalBarChart)bindable;
            // During a rebuild the deferred scroll already reads the current value, so it is
            // skipped here. Setting the value to null never scrolls.
            if (chart._isRendering || newValue == null)
            {
                return;
            }

            // Columns added together with this change are laid out first.
            Device.BeginInvokeOnMainThread(async () => await chart.ScrollToItem((HorizontalBarChartValueViewModel)newValue, chart.IsAutoScrollingAnimationEnabled));
        }

        /// <summary>
        /// Columns have a fixed width, so the column's position is its index times that width; the
        /// column is centred in the view.
        /// </summary>
        private Task ScrollToItem(HorizontalBarChartValueViewModel item, bool isAnimated)
        {
            int index = _columns.FindIndex(c => c.Item == item);
            if (index < 0)
            {
                return Task.CompletedTask;
            }

            // With ColumnWidth 50 and Width 300, the column at index 10 starts at 500, and 500 -
            // 125 = 375 centres it. For index 1 the result is 50 - 125, below 0, so it is clamped
            // to 0.
            double scrollX = Math.Max(0d, index * ColumnWidth - (Width - ColumnWidth) / 2d);
            return _scrollView.ScrollToAsync(scrollX, 0d, isAnimated);
        }

        /// <summary>
        /// The end commands run once each time an end is reached, not on every scroll event there.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Edge states are not updated while rendering either, so the first scroll after a
            // rebuild can raise an end command.
            if (_isRendering)
            {
                return;
            }

            bool isAtLeftEnd = e.ScrollX <= 0d;
            // Allows a tolerance of one unit. With ContentSize.Width 1000 and a view width of 300,
            // any ScrollX of 699 or more counts as the right end.
            bool isAtRightEnd = e.ScrollX >= _scrollView.ContentSize.Width - _scrollView.Width - 1d;

            if (isAtLeftEnd && !_isAtLeftEnd)
            {
                ScrolledToLeftEndCommand?.Execute(null);
            }
            if (isAtRightEnd && !_isAtRightEnd)
            {
                ScrolledToRightEndCommand?.Execute(null);
            }

            _isAtLeftEnd = isAtLeftEnd;
            _isAtRightEnd = isAtRightEnd;
        }

        #endregion

        /// <summary>
        /// The views of one column: the bar, bottom-aligned above the key field.
        /// </summary>
        private class ChartColumn
        {
            public HorizontalBarChartValueViewModel Item { get; }
            public Grid Root { get; }
            public BoxView Bar { get; }
            public Label Key { get; }

            /// <summary>
            /// The bar is bottom-aligned in the star-sized row 0, so it grows upward from the key
            /// field as its HeightRequest increases.
            /// </summary>
            public ChartColumn(HorizontalBarChartValueViewModel item)
            {
                Item = item;
                Bar = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0d, BarTopMargin, 0d, 0d)
                };
                Key = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Root = new Grid { RowSpacing = 0d };
                Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Root.Children.Add(Bar, 0, 0);
                Root.Children.Add(Key, 0, 1);
            }
        }
    }
}
