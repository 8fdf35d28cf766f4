/*
 * A pop-up panel for choosing a metronome time signature: the number of beats per bar and a bar
 * base chosen from a fixed list, with an icon that follows the base. Plus and minus handlers step
 * each value within its range and write it through the bindable properties. A PropertyChanged
 * handler refreshes the icon whenever BarBase changes, including when a binding sets it without
 * going through the property setter. SetRowCellsOrientation places the two value cells side by
 * side or stacked; the constructor applies the stacked layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welrazo.Helpers;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegularMetronomeTimeSignatureControl : AnimatedDialogBase
    {
        #region Property Definitions

        /// <summary>
        /// Starts at 8. The plus and minus handlers keep it within 1 to 24, but a direct set or a
        /// binding can store any int.
        /// </summary>
        public static readonly BindableProperty BeatsPerBarProperty = BindableProperty.Create(nameof(BeatsPerBar), typeof(int),
            typeof(RegularMetronomeTimeSignatureControl), 8, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The default of 8 appears in the bar-base list, so stepping up or down works from the
        /// start.
        /// </summary>
        public static readonly BindableProperty BarBaseProperty = BindableProperty.Create(nameof(BarBase), typeof(int),
            typeof(RegularMetronomeTimeSignatureControl), 8, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Run with a null parameter when the close button is clicked, so the host decides how the
        /// panel is hidden.
        /// </summary>
        public static readonly BindableProperty HideChangeMenuCommandProperty = BindableProperty.Create(nameof(HideChangeMenuCommand), typeof(ICommand),
            typeof(RegularMetronomeTimeSignatureControl), null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsCloseButtonVisibleProperty = BindableProperty.Create(nameof(IsCloseButtonVisible), typeof(bool),
            typeof(RegularMetronomeTimeSignatureControl), false, defaultBindingMode: BindingMode.OneWay);
        #endregion

        #region Properties

        public int BeatsPerBar
        {
            get { return Convert.ToInt32(GetValue(BeatsPerBarProperty)); }
            set { SetValue(BeatsPerBarProperty, value); }
        }

        public int BarBase
        {
            get { return Convert.ToInt32(GetValue(BarBaseProperty)); }
            set
            {
                SetValue(BarBaseProperty, value);
                // A binding that writes the value calls SetValue directly and skips this setter.
                // The PropertyChanged handler below covers that path too.
                OnPropertyChanged(nameof(BarBaseIcon));
            }
        }

        public ICommand HideChangeMenuCommand
        {
            get { return (ICommand)GetValue(HideChangeMenuCommandProperty); }
            set { SetValue(HideChangeMenuCommandProperty, value); }
        }

        public bool IsCloseButtonVisible
        {
            get { return Convert.ToBoolean(GetValue(IsCloseButtonVisibleProperty)); }
            set { SetValue(IsCloseButtonVisibleProperty, value); }
        }

        private List<int> BarBases
        {
            get { return _barBases; }
            set { _barBases = value; }
        }

        #endregion

        /// <summary>
        /// Ascending order matters: the bar-base handlers step to the neighbouring index, so the
        /// order here is the order the user moves through.
        /// </summary>
        private List<int> _barBases;

        public RegularMetronomeTimeSignatureControl() : base(HideDirection.Y)
        {
            InitializeComponent();

            _barBases = new List<int>() { 4, 8, 12, 16, 20, 24 };

            // The discrete slider gets the same list instance that the stepping handlers search.
            DiscreteSlider.ItemsSource = _barBases;
            PropertyChanged += RegularMetronomeTimeSignatureControl_PropertyChanged;

            // The time-signature layout binds to this control's own properties rather than to an
            // outer binding context.
            LayoutChangeTimeSignature.BindingContext = this;

            SetRowCellsOrientation(StackOrientation.Vertical);
        }

        public void SetRowCellsOrientation(StackOrientation orientation)
        {
            // Both definition sets are cleared because the previous layout may have used either
            // columns or rows.
            GridRoot.ColumnDefinitions.Clear();
            GridRoot.RowDefinitions.Clear();

            if (orientation == StackOrientation.Horizontal)
            {
                GridRoot.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
            };

                // Cell positions are queued on the main thread, so they take effect after this
                // call returns, not during it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    GridCellBeatCount.SetValue(Grid.RowProperty, 0);
                    GridCellBarBase.SetValue(Grid.RowProperty, 0);
                    GridCellBeatCount.SetValue(Grid.ColumnProperty, 0);
                    GridCellBarBase.SetValue(Grid.ColumnProperty, 1);
                });
            }
            else
            {
                GridRoot.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
            };

                Device.BeginInvokeOnMainThread(() =>
                {
                    GridCellBeatCount.SetValue(Grid.ColumnProperty, 0);
                    GridCellBarBase.SetValue(Grid.ColumnProperty, 0);
                    GridCellBeatCount.SetValue(Grid.RowProperty, 0);
                    GridCellBarBase.SetValue(Grid.RowProperty, 1);
                });
            }
        }

        private void AddBeatsPerBar(object sender, EventArgs e)
        {
            // Adds a beat only while the count is below 24; at 24 the click does nothing.
            if (BeatsPerBar < 24)
            {
                BeatsPerBar++;
            }
        }

        private void SubtractBeatsPerBar(object sender, EventArgs e)
        {
            if (BeatsPerBar > 1)
            {
                BeatsPerBar--;
            }
        }

        private void AddBarBase(object sender, EventArgs e)
        {
            if (BarBases != null && BarBases.Any())
            {
                // IndexOf returns -1 when the current base is not in the list. For example, a
                // bound value of 10 gives -1, so the step-up below moves to index 0, which is 4.
                var index = BarBases.IndexOf(BarBase);

                // At the last entry (24, index 5) there is no next value, so the base stays where
                // it is.
                if (index < BarBases.Count - 1)
                {
                    BarBase = BarBases[index + 1];
                }
            }
        }

        private void SubtractBarBase(object sender, EventArgs e)
        {
            if (BarBases != null && BarBases.Any())
            {
                var index = BarBases.IndexOf(BarBase);

                // This also blocks the -1 case, so a base that is not in the list cannot be
                // stepped down; it can only be stepped up.
                if (index > 0)
                {
                    BarBase = BarBases[index - 1];
                }
            }
        }

        private void HideChangeMenuClicked(object sender, EventArgs e)
        {
            HideChangeMenuCommand?.Execute(null);
        }

        private void RegularMetronomeTimeSignatureControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This check covers every way BarBase can change, including bindings, so the icon
            // binding is refreshed.
            if (e.PropertyName == "BarBase")
            {
                OnPropertyChanged(nameof(BarBaseIcon));
            }
        }

        public ImageSource BarBaseIcon
        {
            get
            {
                // Each entry in the bar-base list has its own themed icon. For example, 12 maps to
                // the triplet icon. Any other value falls back to the hamburger icon.
                switch (BarBase)
                {
                    case 4:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_quarter.png"));
                    case 8:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_eight.png"));
                    case 12:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_triplet.png"));
                    case 16:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_sixteen.png"));
                    case 20:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_quintuplets.png"));
                    case 24:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_sixtuplets.png"));
                    default:
                        return ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_hamburger.png"));
                }
            }
        }
    }
}
