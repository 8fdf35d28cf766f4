/*
 * Draws a list of labelled horizontal bars and rebuilds every row from scratch whenever any of its
 * bindable properties changes. The change callback calls Render. Render sums each named property
 * over the data items by reflection, drops zero rows if asked, finds the largest total and passes
 * each row with that maximum to CreateRow. CreateRow builds a two-row grid whose star-sized
 * columns split the width in proportion to the value, so each bar is measured against the longest
 * one. The rows live in one StackLayout that the constructor creates and sets as the content.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Welrazo.Helpers;
using Xamarin.Forms;

namespace Welrazo.CustomControls.PracticeCharts
{
    /// <summary>
    /// A vertical list of horizontal bars, one row per name in KeyPropertiesArray. A row's value
    /// is that int property added up over every item of DataSource, shown as time (seconds); its
    /// label is the property name passed through KeyPropertiesToDisplayStringConverter. Bars are
    /// as long as their value relative to the largest one.
    /// </summary>
    public class VerticalDetailsBarChart : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// Every property registers the same OnChartChanged callback, so setting several properties
        /// one after another rebuilds the chart once for each property.
        /// </summary>
        public static readonly BindableProperty BarHeightProperty = BindableProperty.Create(nameof(BarHeight), typeof(double), typeof(VerticalDetailsBarChart), 15d, propertyChanged: OnChartChanged);
        public static readonly BindableProperty BarCornerRadiusProperty = BindableProperty.Create(nameof(BarCornerRadius), typeof(double), typeof(VerticalDetailsBarChart), 0d, propertyChanged: OnChartChanged);
        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(VerticalDetailsBarChart), Color.Default, propertyChanged: OnChartChanged);
        public static readonly BindableProperty KeyFontColorProperty = BindableProperty.Create(nameof(KeyFontColor), typeof(Color), typeof(VerticalDetailsBarChart), Color.Default, propertyChanged: OnChartChanged);
        public static readonly BindableProperty ValueFontColorProperty = BindableProperty.Create(nameof(ValueFontColor), typeof(Color), typeof(VerticalDetailsBarChart), Color.Default, propertyChanged: OnChartChanged);
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(VerticalDetailsBarChart), null, propertyChanged: OnChartChanged);
        public static readonly BindableProperty KeyPropertiesArrayProperty = BindableProperty.Create(nameof(KeyPropertiesArray), typeof(string[]), typeof(VerticalDetailsBarChart), null, propertyChanged: OnChartChanged);
        public static readonly BindableProperty KeyPropertiesToDisplayStringConverterProperty = BindableProperty.Create(nameof(KeyPropertiesToDisplayStringConverter), typeof(IValueConverter), typeof(VerticalDetailsBarChart), null, propertyChanged: OnChartChanged);
        public static readonly BindableProperty IsRenderingEmptyPropertiesEnabledProperty = BindableProperty.Create(nameof(IsRenderingEmptyPropertiesEnabled), typeof(bool), typeof(VerticalDetailsBarChart), true, propertyChanged: OnChartChanged);

        public double BarHeight
        {
            get => (double)GetValue(BarHeightProperty);
            set => SetValue(BarHeightProperty, value);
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

        public Color KeyFontColor
        {
            get => (Color)GetValue(KeyFontColorProperty);
            set => SetValue(KeyFontColorProperty, value);
        }

        public Color ValueFontColor
        {
            get => (Color)GetValue(ValueFontColorProperty);
            set => SetValue(ValueFontColorProperty, value);
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public string[] KeyPropertiesArray
        {
            get => (string[])GetValue(KeyPropertiesArrayProperty);
            set => SetValue(KeyPropertiesArrayProperty, value);
        }

        public IValueConverter KeyPropertiesToDisplayStringConverter
        {
            get => (IValueConverter)GetValue(KeyPropertiesToDisplayStringConverterProperty);
            set => SetValue(KeyPropertiesToDisplayStringConverterProperty, value);
        }

        /// <summary>
        /// When false, rows whose value is 0 are left out.
        /// </summary>
        public bool IsRenderingEmptyPropertiesEnabled
        {
            get => (bool)GetValue(IsRenderingEmptyPropertiesEnabledProperty);
            set => SetValue(IsRenderingEmptyPropertiesEnabledProperty, value);
        }

        #endregion

        /// <summary>
        /// Created once and kept. Render only clears and refills its children, so Content is not
        /// reassigned.
        /// </summary>
        private readonly StackLayout _rowsLayout;

        public VerticalDetailsBarChart()
        {
            _rowsLayout = new StackLayout { Spacing = 6d };
            Content = _rowsLayout;
        }

        private static void OnChartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((VerticalDetailsBarChart)bindable).Render();
        }

        private void Render()
        {
            // This runs before the null checks, so clearing DataSource or KeyPropertiesArray
            // empties the chart instead of leaving the old rows on screen.
            _rowsLayout.Children.Clear();

            // The source is materialized once, so it is enumerated a single time even though the
            // sum below walks the list once per key.
            var items = DataSource?.Cast<object>().ToList();
            var keyProperties = KeyPropertiesArray;
            // Both must be set before anything is drawn. The order in which they are bound does
            // not matter, because each change renders again.
            if (items == null || keyProperties == null)
            {
                return;
            }

            // Each item's runtime type must have a public int property with the key's name, or
            // Render throws. Sum over ints is checked, so a total beyond int.MaxValue throws
            // OverflowException. With no items, every total is 0.
            var rows = keyProperties
                .Select(key => (Key: key, Value: items.Sum(item => (int)item.GetType().GetProperty(key).GetValue(item))))
                .Where(row => IsRenderingEmptyPropertiesEnabled || row.Value != 0)
                .ToList();
            // DefaultIfEmpty(0) keeps Max from throwing when every row was filtered out or
            // KeyPropertiesArray is empty. In that case the loop below adds nothing.
            int maxValue = rows.Select(row => row.Value).DefaultIfEmpty(0).Max();

            foreach (var (key, value) in rows)
            {
                _rowsLayout.Children.Add(CreateRow(key, value, maxValue));
            }
        }

        private View CreateRow(string key, int value, int maxValue)
        {
            // Fraction of the width given to the bar. Totals 30, 120 and 60 give maxValue 120 and
            // lengths 0.25, 1 and 0.5. When maxValue is 0, every bar gets 0 and no division
            // happens.
            double barLength = maxValue > 0 ? (double)value / maxValue : 0d;

            var row = new Grid { ColumnSpacing = 6d, RowSpacing = 3d };
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(BarHeight) });
            // The bar takes its share of the width; the rest of the row stays empty.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(barLength, GridUnitType.Star) });
            // The remainder column. A length of 0.25 gives 0.25* and 0.75*, so the bar takes a
            // quarter of the width; at 1 this column is 0* and the bar fills the row.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d - barLength, GridUnitType.Star) });

            // If the converter returns null or something that is not a string, the label falls
            // back to the raw property name.
            var keyLabel = new Label
            {
                Text = KeyPropertiesToDisplayStringConverter?.Convert(key, typeof(string), null, CultureInfo.CurrentCulture) as string ?? key,
                TextColor = KeyFontColor,
                HorizontalTextAlignment = TextAlignment.Start
            };
            var valueLabel = new Label
            {
                Text = StaticValueConverters.ToMinSOrHMinSString(value),
                TextColor = ValueFontColor,
                HorizontalTextAlignment = TextAlignment.End
            };
            var bar = new BoxView
            {
                Color = BarColor,
                CornerRadius = new CornerRadius(BarCornerRadius)
            };

            // Both labels share cell 0,0 across both columns. The key aligns to the start and the
            // value to the end, so they sit at opposite ends of one line above the bar.
            row.Children.Add(keyLabel, 0, 0);
            Grid.SetColumnSpan(keyLabel, 2);
            row.Children.Add(valueLabel, 0, 0);
            Grid.SetColumnSpan(valueLabel, 2);
            // The bar occupies only column 0 of the second row, which is BarHeight tall, so its
            // width follows the star split above.
            row.Children.Add(bar, 0, 1);
            return row;
        }
    }
}
