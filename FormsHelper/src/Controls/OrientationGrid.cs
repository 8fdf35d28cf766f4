/*
 * A Grid that, on each size change, swaps in either the portrait or the landscape row and column
 * definitions and moves every child to the row and column held in its matching attached
 * properties. Orientation comes from comparing Width to Height, with a square counting as
 * landscape. Layout is applied only from the SizeChanged handler, so values set later take effect
 * on the next resize.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    public class OrientationGrid : Grid
    {
        /// <summary>
        /// The default collection is built once in this static field, so every grid that leaves it
        /// unset shares the same single-row instance.
        /// </summary>
        public static BindableProperty PortraitRowDefinitionsProperty = BindableProperty.Create(nameof(PortraitRowDefinitions), typeof(RowDefinitionCollection), typeof(OrientationGrid), new RowDefinitionCollection { new RowDefinition() }, BindingMode.OneWay);

        public RowDefinitionCollection PortraitRowDefinitions
        {
            get => (RowDefinitionCollection)GetValue(PortraitRowDefinitionsProperty);
            set => SetValue(PortraitRowDefinitionsProperty, value);
        }

        /// <summary>
        /// Same shared single-column default as the row collections.
        /// </summary>
        public static BindableProperty PortraitColumnDefinitionsProperty = BindableProperty.Create(nameof(PortraitColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(OrientationGrid), new ColumnDefinitionCollection { new ColumnDefinition() }, BindingMode.OneWay);

        public ColumnDefinitionCollection PortraitColumnDefinitions
        {
            get => (ColumnDefinitionCollection)GetValue(PortraitColumnDefinitionsProperty);
            set => SetValue(PortraitColumnDefinitionsProperty, value);
        }

        public static BindableProperty LandscapeRowDefinitionsProperty = BindableProperty.Create(nameof(LandscapeRowDefinitions), typeof(RowDefinitionCollection), typeof(OrientationGrid), new RowDefinitionCollection { new RowDefinition() }, BindingMode.OneWay);

        public RowDefinitionCollection LandscapeRowDefinitions
        {
            get => (RowDefinitionCollection)GetValue(LandscapeRowDefinitionsProperty);
            set => SetValue(LandscapeRowDefinitionsProperty, value);
        }

        public static BindableProperty LandscapeColumnDefinitionsProperty = BindableProperty.Create(nameof(LandscapeColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(OrientationGrid), new ColumnDefinitionCollection { new ColumnDefinition() }, BindingMode.OneWay);

        public ColumnDefinitionCollection LandscapeColumnDefinitions
        {
            get => (ColumnDefinitionCollection)GetValue(LandscapeColumnDefinitionsProperty);
            set => SetValue(LandscapeColumnDefinitionsProperty, value);
        }

        /// <summary>
        /// Attached to each child and kept apart from Grid.Row, which the size handler overwrites
        /// from this value; a child that never sets it goes to row 0.
        /// </summary>
        public static readonly BindableProperty PortraitRowProperty = BindableProperty.CreateAttached("PortraitRow", typeof(int), typeof(OrientationGrid), 0, BindingMode.OneWay);

        /// <summary>
        /// Only stores the value; the child moves on the grid's next size change, not at once.
        /// </summary>
        public static void SetPortraitRow(BindableObject view, int value) => view.SetValue(PortraitRowProperty, value);

        public static int GetPortraitRow(BindableObject view) => (int)view.GetValue(PortraitRowProperty);

        public static readonly BindableProperty PortraitColumnProperty = BindableProperty.CreateAttached("PortraitColumn", typeof(int), typeof(OrientationGrid), 0, BindingMode.OneWay);

        public static void SetPortraitColumn(BindableObject view, int value) => view.SetValue(PortraitColumnProperty, value);

        public static int GetPortraitColumn(BindableObject view) => (int)view.GetValue(PortraitColumnProperty);

        public static readonly BindableProperty LandscapeRowProperty = BindableProperty.CreateAttached("LandscapeRow", typeof(int), typeof(OrientationGrid), 0, BindingMode.OneWay);

        public static void SetLandscapeRow(BindableObject view, int value) => view.SetValue(LandscapeRowProperty, value);

        public static int GetLandscapeRow(BindableObject view) => (int)view.GetValue(LandscapeRowProperty);

        public static readonly BindableProperty LandscapeColumnProperty = BindableProperty.CreateAttached("LandscapeColumn", typeof(int), typeof(OrientationGrid), 0, BindingMode.OneWay);

        public static void SetLandscapeColumn(BindableObject view, int value) => view.SetValue(LandscapeColumnProperty, value);

        public static int GetLandscapeColumn(BindableObject view) => (int)view.GetValue(LandscapeColumnProperty);

        /// <summary>
        /// Neither layout is applied at construction; the first one appears when a positive size is
        /// reported.
        /// </summary>
        public OrientationGrid()
        {
            SizeChanged += OrientationGrid_SizeChanged;
        }

        private void OrientationGrid_SizeChanged(object sender, EventArgs e)
        {
            // Skips zero or negative sizes, as before the first layout, so no layout is picked
            // from a meaningless comparison.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            //Portrait?
            if (Width < Height)
            {
                // Reached only when strictly taller than wide, e.g. 400 by 800; a 600 by 600 grid
                // takes the landscape branch.
                RowDefinitions = PortraitRowDefinitions;
                ColumnDefinitions = PortraitColumnDefinitions;
                if (Children != null && Children.Any())
                {
                    foreach (var child in Children)
                    {
                        // Overwrites the child's Grid.Row and Grid.Column, so a position set
                        // directly with Grid.SetRow is lost on the next resize.
                        SetRow(child, GetPortraitRow(child));
                        SetColumn(child, GetPortraitColumn(child));
                    }
                }
            }
            //Landscape
            else
            {
                // Mirrors the portrait branch, using the landscape definitions and attached
                // values.
                RowDefinitions = LandscapeRowDefinitions;
                ColumnDefinitions = LandscapeColumnDefinitions;
                if (Children != null && Children.Any())
                {
                    foreach (var child in Children)
                    {
                        // A child without LandscapeRow or LandscapeColumn set lands at 0,0 here,
                        // even if its portrait position differs.
                        SetRow(child, GetLandscapeRow(child));
                        SetColumn(child, GetLandscapeColumn(child));
                    }
                }
            }
        }
    }
}
