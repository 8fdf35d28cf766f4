/*
 * Builds a two-row grid in code, with the beats per bar in the first row and the bar base in the
 * second. Each row has a translated caption, a label bound to the value, and - and + buttons. The
 * buttons change the properties directly. Because the grid's BindingContext is the control itself,
 * the value labels follow every change, including values pushed in through a binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welrazo.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PlaylistEditor
{
    /// <summary>
    /// Picks a time signature with -/+ buttons: beats per bar from 1 to 24, and the bar base from
    /// 4, 8, 12, 16, 20 and 24. Both values bind two-way by default.
    /// </summary>
    public class TimeSignatureSelector : ContentView
    {
        private const int MinBeatsPerBar = 1;
        private const int MaxBeatsPerBar = 24;

        private static readonly List<int> BarBases = new List<int> { 4, 8, 12, 16, 20, 24 };

        /// <summary>
        /// Both properties default to 8. The step buttons keep values within their ranges, but a
        /// value set through a binding is not checked.
        /// </summary>
        public static readonly BindableProperty BeatsPerBarProperty = BindableProperty.Create(nameof(BeatsPerBar), typeof(int),
            typeof(TimeSignatureSelector), 8, BindingMode.TwoWay);

        public static readonly BindableProperty BarBaseProperty = BindableProperty.Create(nameof(BarBase), typeof(int),
            typeof(TimeSignatureSelector), 8, BindingMode.TwoWay);

        public int BeatsPerBar
        {
            // Reads the stored value through Convert.ToInt32 rather than a direct cast.
            get => Convert.ToInt32(GetValue(BeatsPerBarProperty));
            set => SetValue(BeatsPerBarProperty, value);
        }

        public int BarBase
        {
            get => Convert.ToInt32(GetValue(BarBaseProperty));
            set => SetValue(BarBaseProperty, value);
        }

        public TimeSignatureSelector()
        {
            var grid = new Grid
            {
                BindingContext = this,
                RowDefinitions = { new RowDefinition(), new RowDefinition() },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // Beats are clamped to 1..24 one step at a time. A bound value outside the range, such
            // as 30, becomes 29 with - and 24 with +.
            AddRow(grid, 0, "TicksPerBar", nameof(BeatsPerBar),
                () => BeatsPerBar = Math.Max(MinBeatsPerBar, BeatsPerBar - 1),
                () => BeatsPerBar = Math.Min(MaxBeatsPerBar, BeatsPerBar + 1));

            // Each tap moves to the next listed base and stops at the ends, e.g. 12 gives 16 with +.
            AddRow(grid, 1, "BarBase", nameof(BarBase),
                () => BarBase = BarBases.Where(b => b < BarBase).DefaultIfEmpty(BarBases.First()).Max(),
                () => BarBase = BarBases.Where(b => b > BarBase).DefaultIfEmpty(BarBases.Last()).Min());

            Content = grid;
        }

        private static void AddRow(Grid grid, int row, string captionKey, string valuePath, Action subtract, Action add)
        {
            var caption = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Key = captionKey }).ProvideValue(null),
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            SetLabelStyle(caption);
            grid.Children.Add(caption, 0, row);

            var value = new Label { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(6, 0) };
            SetLabelStyle(value);
            // The path resolves against the grid's BindingContext, which is this control, so the
            // label shows BeatsPerBar or BarBase.
            value.SetBinding(Label.TextProperty, valuePath);
            grid.Children.Add(value, 1, row);

            grid.Children.Add(CreateStepButton("-", subtract), 2, row);
            grid.Children.Add(CreateStepButton("+", add), 3, row);
        }

        private static void SetLabelStyle(Label label)
        {
            // These resource keys must exist in Application.Current.Resources before the control
            // is constructed.
            label.TextColor = (Color)Application.Current.Resources["FontWhite"];
            label.FontSize = (double)Application.Current.Resources["LabelMediumFontSize"];
        }

        private static Button CreateStepButton(string text, Action step)
        {
            var button = new Button
            {
                Text = text,
                TextColor = (Color)Application.Current.Resources["FontWhite"],
                FontSize = (double)Application.Current.Resources["ButtonMediumFontSize"],
                BackgroundColor = (Color)Application.Current.Resources["MetronomeButton"]
            };
            // The handler reads the current property value when the button is clicked, so repeated
            // taps build on the latest value.
            button.Clicked += (s, e) => step();
            return button;
        }
    }
}
