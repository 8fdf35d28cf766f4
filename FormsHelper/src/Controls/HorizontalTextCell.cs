/*
 * Builds a list cell that shows a bold text label in a fixed-width left column and a detail label
 * filling the rest of a two-column Grid. The grid is created once in the constructor, and its
 * children are rebuilt from scratch in OnBindingContextChanged. Labels are created there only for
 * non-empty Text and Detail, and the first column's width comes from the length of Text. A
 * PropertyChanged handler copies later colour changes into the existing labels; other values are
 * read only when the labels are built. The layout, textLabel and detailLabel fields carry this
 * state between those steps.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    public class HorizontalTextCell : ViewCell
    {
        /// <summary>
        /// Created once and kept as the cell's View; only its children and column definitions
        /// change afterwards.
        /// </summary>
        Grid layout;
        /// <summary>
        /// Null whenever Text was empty at the last rebuild, which the colour handler checks before
        /// writing.
        /// </summary>
        Label textLabel;
        Label detailLabel;

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(String), typeof(HorizontalTextCell), default(string), BindingMode.TwoWay);

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// White by default.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(HorizontalTextCell), Color.White, BindingMode.TwoWay);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        
        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create("TextFontSize", typeof(double), typeof(HorizontalTextCell), Device.GetNamedSize(NamedSize.Medium, typeof(Label)), BindingMode.TwoWay);
        
        /// <summary>
        /// The FontSizeConverter lets XAML give a named size such as "Small" instead of a number.
        /// </summary>
        [Xamarin.Forms.TypeConverter(typeof(FontSizeConverter))]
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        /// <summary>
        /// Drives the horizontal text alignment of both labels and, through
        /// GetHorizontalOptionsBasedOnTextAlignment, where the detail label sits in its column.
        /// </summary>
        public static readonly BindableProperty CellTextAlignmentProperty =
            BindableProperty.Create("CellTextAlignment", typeof(TextAlignment), typeof(HorizontalTextCell), TextAlignment.Start, BindingMode.TwoWay);

        public TextAlignment CellTextAlignment
        {
            get { return (TextAlignment)GetValue(CellTextAlignmentProperty); }
            set { SetValue(CellTextAlignmentProperty, value); }
        }

        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create("Detail", typeof(String), typeof(HorizontalTextCell), default(string), BindingMode.TwoWay);

        public String Detail
        {
            get { return (String)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        /// <summary>
        /// Gray by default, so the detail stands apart from the white text.
        /// </summary>
        public static readonly BindableProperty DetailColorProperty =
            BindableProperty.Create("DetailColor", typeof(Color), typeof(HorizontalTextCell), Color.Gray, BindingMode.TwoWay);

        public Color DetailColor
        {
            get { return (Color)GetValue(DetailColorProperty); }
            set { SetValue(DetailColorProperty, value); }
        }

        public static readonly BindableProperty DetailFontSizeProperty =
            BindableProperty.Create("DetailFontSize", typeof(double), typeof(HorizontalTextCell), Device.GetNamedSize(NamedSize.Small, typeof(Label)), BindingMode.TwoWay);

        [Xamarin.Forms.TypeConverter(typeof(FontSizeConverter))]
        public double DetailFontSize
        {
            get { return (double)GetValue(DetailFontSizeProperty); }
            set { SetValue(DetailFontSizeProperty, value); }
        }

        public HorizontalTextCell() : base()
        {
            layout = new Grid();
            View = layout;
            // Subscribing to its own PropertyChanged lets colour changes made after a rebuild
            // reach labels that already exist.
            PropertyChanged += HorizontalTextCell_PropertyChanged;
        }

        private void HorizontalTextCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A label exists only if its string was non-empty at the last rebuild; the string is
            // checked again because it may have been cleared since.
            if (e.PropertyName == "TextColor")
            {
                if (textLabel != null)
                {
                    if (!String.IsNullOrEmpty(Text))
                    {
                        textLabel.TextColor = this.TextColor;
                    }
                }
            }

            if (e.PropertyName == "DetailColor")
            {
                if (detailLabel != null)
                {
                    if (!String.IsNullOrEmpty(Detail))
                    {
                        detailLabel.TextColor = this.DetailColor;
                    }
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Clearing before rebuilding keeps repeated context changes, as when a cell is reused,
            // from stacking labels. Nulling the fields stops the colour handler from writing into
            // discarded labels.
            layout.Children.Clear();
            textLabel = null;
            detailLabel = null;

            // With a null context the grid is left empty.
            if (BindingContext != null)
            {
                if (!String.IsNullOrEmpty(Text))
                {
                    textLabel = new Label();
                    textLabel.LineBreakMode = LineBreakMode.NoWrap;
                    textLabel.MinimumWidthRequest = 80;
                    textLabel.Text = this.Text;
                    textLabel.TextColor = this.TextColor;
                    textLabel.FontSize = this.TextFontSize;
                    textLabel.VerticalTextAlignment = TextAlignment.Center;
                    textLabel.FontAttributes = FontAttributes.Bold;
                    // End places the bold text against the detail column.
                    textLabel.HorizontalOptions = LayoutOptions.End;

                    textLabel.Text = this.Text;
                    textLabel.TextColor = this.TextColor;
                    textLabel.FontSize = this.TextFontSize;
                    textLabel.HorizontalTextAlignment = this.CellTextAlignment;

                    // Width comes from the text length: "Age" (3 characters) gives a 35-unit first
                    // column, and "Name" (4) gives 60. Columns are set only here, so when Text is
                    // empty the grid keeps whatever columns it already had.
                    layout.ColumnDefinitions = CreateGridColumnDefinitionCollection(Text.Length);
                    layout.Children.Add(textLabel);
                    Grid.SetColumn(textLabel, 0);
                }

                if (!String.IsNullOrEmpty(Detail))
                {
                    detailLabel = new Label();

                    detailLabel.Text = this.Detail;
                    detailLabel.TextColor = this.DetailColor;
                    detailLabel.FontSize = this.DetailFontSize;
                    detailLabel.VerticalTextAlignment = TextAlignment.Center;
                    // Start, Center and End map to the matching AndExpand option, so the detail
                    // label can take the spare width of column 1.
                    detailLabel.HorizontalOptions = GetHorizontalOptionsBasedOnTextAlignment(this.CellTextAlignment);

                    detailLabel.Text = this.Detail;
                    detailLabel.TextColor = this.DetailColor;
                    detailLabel.FontSize = this.DetailFontSize;
                    detailLabel.HorizontalTextAlignment = this.CellTextAlignment;

                    // The 6-unit left margin spaces the detail from the text and is applied only
                    // when there is a text label to separate it from.
                    if (!String.IsNullOrEmpty(Text))
                    {
                        detailLabel.Margin = new Thickness(6, 0, 0, 0);
                    }

                    layout.Children.Add(detailLabel);
                    // The detail always goes in column 1, whether or not a text label occupies
                    // column 0.
                    Grid.SetColumn(detailLabel, 1);
                }
            }
        }
        
        /// <summary>
        /// Only the first column varies: 0 characters give width 0, 1 to 3 give 35, and anything
        /// longer gives 60. The second column always takes the remaining space.
        /// </summary>
        private ColumnDefinitionCollection CreateGridColumnDefinitionCollection(int charCount)
        {
            ColumnDefinition columnFirst = null;

            if (charCount == 0)
            {
                columnFirst = new ColumnDefinition()
                {
                    Width = new GridLength(0, GridUnitType.Absolute),
                };
            }
            else if (charCount <= 3)
            {
                columnFirst = new ColumnDefinition()
                {
                    Width = new GridLength(35, GridUnitType.Absolute),
                };
            }
            else
            {
                columnFirst = new ColumnDefinition()
                {
                    Width = new GridLength(60, GridUnitType.Absolute),
                };
            }

            // A star width of 1 gives the second column all the width left after the absolute
            // first column.
            return new ColumnDefinitionCollection() {
                columnFirst,
                new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
            };
        }

        private LayoutOptions GetHorizontalOptionsBasedOnTextAlignment(TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Start:
                    return LayoutOptions.StartAndExpand;

                case TextAlignment.Center:
                    return LayoutOptions.CenterAndExpand;

                case TextAlignment.End:
                    return LayoutOptions.EndAndExpand;

                // Any value outside the three named alignments falls back to StartAndExpand, the
                // same as Start.
                default:
                    return LayoutOptions.StartAndExpand;
            }
        }
    }
}
