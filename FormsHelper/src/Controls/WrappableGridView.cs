/*
 * Builds a grid of item views inside a scroll view, one templated view per item, placed row by row
 * in as many equal-width columns as the current width fits. Layout properties and column-count
 * changes from size allocation rebuild every view from scratch, while selection and colour
 * properties only repaint the existing views. Each view's BindingContext is its item, and
 * selection colouring, tap handling and WrapScrollTo all find a view by comparing that item with
 * Equals.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    /// <summary>
    /// Scrollable grid that lays out one ColumnTemplate view per item of WrapItemsSource, as many
    /// per row as ColumnMinWidth allows, and marks the SelectedItem's view with its own colour.
    /// </summary>
    public class WrappableGridView : ScrollView
    {
        /// <summary>
        /// Only assigning a new value to one of these three triggers a rebuild; the code does not
        /// listen for changes inside the collection.
        /// </summary>
        public static readonly BindableProperty WrapItemsSourceProperty =
            BindableProperty.Create(nameof(WrapItemsSource), typeof(IEnumerable), typeof(WrappableGridView), null, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty ColumnTemplateProperty =
            BindableProperty.Create(nameof(ColumnTemplate), typeof(DataTemplate), typeof(WrappableGridView), null, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty ColumnMinWidthProperty =
            BindableProperty.Create(nameof(ColumnMinWidth), typeof(double), typeof(WrappableGridView), 100d, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Changing any of these four only repaints existing views, without recreating them.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(WrappableGridView), null, propertyChanged: OnColorPropertyChanged);

        public static readonly BindableProperty SelectedItemBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedItemBackgroundColor), typeof(Color), typeof(WrappableGridView), Color.Default, propertyChanged: OnColorPropertyChanged);

        public static readonly BindableProperty UnselectedItemBackgroundColorProperty =
            BindableProperty.Create(nameof(UnselectedItemBackgroundColor), typeof(Color), typeof(WrappableGridView), Color.Default, propertyChanged: OnColorPropertyChanged);

        public static readonly BindableProperty ViewCustomBackgroundColorPropertyNameProperty =
            BindableProperty.Create(nameof(ViewCustomBackgroundColorPropertyName), typeof(string), typeof(WrappableGridView), null, propertyChanged: OnColorPropertyChanged);

        /// <summary>
        /// No change callback: tap handlers read this property when the tap happens, so a new
        /// command takes effect without a rebuild.
        /// </summary>
        public static readonly BindableProperty ItemTappedCommandProperty =
            BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(WrappableGridView));

        private readonly Grid _grid;
        /// <summary>
        /// Zero until the first size allocation with a positive width; BuildItemViews lays out
        /// nothing while it is zero.
        /// </summary>
        private int _columnCount;

        public WrappableGridView()
        {
            _grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Content = _grid;
        }

        public IEnumerable WrapItemsSource
        {
            get => (IEnumerable)GetValue(WrapItemsSourceProperty);
            set => SetValue(WrapItemsSourceProperty, value);
        }

        public DataTemplate ColumnTemplate
        {
            get => (DataTemplate)GetValue(ColumnTemplateProperty);
            set => SetValue(ColumnTemplateProperty, value);
        }

        public double ColumnMinWidth
        {
            get => Convert.ToDouble(GetValue(ColumnMinWidthProperty));
            set => SetValue(ColumnMinWidthProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public Color SelectedItemBackgroundColor
        {
            get => (Color)GetValue(SelectedItemBackgroundColorProperty);
            set => SetValue(SelectedItemBackgroundColorProperty, value);
        }

        public Color UnselectedItemBackgroundColor
        {
            get => (Color)GetValue(UnselectedItemBackgroundColorProperty);
            set => SetValue(UnselectedItemBackgroundColorProperty, value);
        }

        /// <summary>
        /// Name of a Color property of the item views that takes the selected/unselected colour;
        /// when empty, their BackgroundColor does.
        /// </summary>
        public string ViewCustomBackgroundColorPropertyName
        {
            get => (string)GetValue(ViewCustomBackgroundColorPropertyNameProperty);
            set => SetValue(ViewCustomBackgroundColorPropertyNameProperty, value);
        }

        /// <summary>
        /// Executed with the tapped item.
        /// </summary>
        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        /// <summary>
        /// Scrolls to the view of the item; does nothing if the item has no view.
        /// </summary>
        public Task WrapScrollTo(object item, ScrollToPosition position, bool animated)
        {
            // Takes the first child whose item equals the given one, so with equal items in the
            // source only the first is reached.
            var view = _grid.Children.FirstOrDefault(child => Equals(child.BindingContext, item));

            return view != null ? ScrollToAsync(view, position, animated) : Task.CompletedTask;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Floor of width over ColumnMinWidth, at least 1: width 350 with ColumnMinWidth 100
            // gives 3 columns, width 80 gives 1.
            var columnCount = Math.Max(1, (int)(width / ColumnMinWidth));
            // Rebuilding only when the count changes keeps other size allocations, such as height
            // changes, from recreating every view; a zero width is skipped so nothing is built
            // before the view is measured.
            if (width > 0 && columnCount != _columnCount)
            {
                _columnCount = columnCount;
                BuildItemViews();
            }
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrappableGridView)bindable).BuildItemViews();
        }

        private static void OnColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrappableGridView)bindable).ApplyItemColors();
        }

        /// <summary>
        /// Waits for the first size allocation, since the column count depends on the width.
        /// </summary>
        private void BuildItemViews()
        {
            // Clearing first means a null source or template after an earlier build leaves an
            // empty grid rather than old views.
            _grid.Children.Clear();
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Clear();

            if (_columnCount == 0 || WrapItemsSource == null || ColumnTemplate == null)
            {
                return;
            }

            for (var column = 0; column < _columnCount; column++)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            var index = 0;
            foreach (var item in WrapItemsSource)
            {
                // A new auto-height row starts each time index reaches a multiple of the column
                // count; with 3 columns, 7 items give rows of 3, 3 and 1.
                if (index % _columnCount == 0)
                {
                    _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var view = (View)ColumnTemplate.CreateContent();
                view.BindingContext = item;

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Captures this iteration's item, so each view executes the command with its own
                // item; with no command set, a tap does nothing.
                tapGestureRecognizer.Tapped += (sender, e) => ItemTappedCommand?.Execute(item);
                view.GestureRecognizers.Add(tapGestureRecognizer);

                // Column is index modulo the column count and row is index divided by it; with 3
                // columns, item 4 goes to column 1, row 1.
                _grid.Children.Add(view, index % _columnCount, index / _columnCount);
                index++;
            }

            // New views are created without the selection colours, so they are painted here.
            ApplyItemColors();
        }

        private void ApplyItemColors()
        {
            foreach (var view in _grid.Children)
            {
                // Every view whose item equals SelectedItem gets the selected colour, so equal
                // duplicates are all marked.
                var color = Equals(view.BindingContext, SelectedItem) ? SelectedItemBackgroundColor : UnselectedItemBackgroundColor;

                if (string.IsNullOrEmpty(ViewCustomBackgroundColorPropertyName))
                {
                    view.BackgroundColor = color;
                }
                else
                {
                    // Sets the named property by reflection on each view's runtime type, so every
                    // item view needs that property, and it must accept a Color.
                    view.GetType().GetProperty(ViewCustomBackgroundColorPropertyName).SetValue(view, color);
                }
            }
        }
    }
}
