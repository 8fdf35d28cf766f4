/*
 * Builds, in code, the list cell used for one sequence entry of a playlist. The cell has a
 * "Remove" context action bound to the item's DeleteCommand and a rounded card that shows either a
 * metronome sequence row or a marker grid, switched by the item's IsContainingMarker. Caption text
 * comes from Translate, and colors, font sizes and converters come from GetResource.
 */
using Welrazo.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Shared.CameraControl;
using Shared.PlatformComponents;

using Welrazo.CustomControls;
using Welrazo.MarkupExtensions;
using FormsHelper.Controls;
using Shared.CustomRenderers.Effects;

namespace Welrazo.ApplicationPages.Playlists
{
	public partial class AddEditPlaylistPage : ContentPage
	{
	    /// <summary>
	    /// Static, so one value is shared by every instance of this page.
	    /// </summary>
	    public static string OperationMode;

        public AddEditPlaylistPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each call returns a new cell whose displayed values all come from bindings against the
        /// item set as the cell's binding context.
        /// </summary>
        private object LoadSequenceItemTemplate()
        {
            var cell = new AnimatedViewCell();

            var deleteItem = new MenuItem
            {
                Icon = new FileImageSource { File = "ic_delete.png" },
                Text = Translate("Remove"),
                IsDestructive = true
            };
            // The binding resolves against the row's own item, so the menu runs that item's
            // DeleteCommand.
            deleteItem.SetBinding(MenuItem.CommandProperty, "DeleteCommand");
            cell.ContextActions.Add(deleteItem);

            var layout = new StackLayout
            {
                BackgroundColor = (Color)GetResource("SecondaryText"),
                Margin = new Thickness(24, 1, 0, 1),
                Padding = new Thickness(3, 3, 3, 3)
            };
            // Sets the attached corner-radius value of 15 read by RoundedCornersEffect for this
            // card.
            layout.SetValue(RoundedCornersEffect.CornerRadiusProperty, 15);

            // Hidden label passed to the time converter to tell audio tracks apart
            var isAudioTrackLabel = new Label
            {
                StyleId = "LabelIsAudioTrackConverterParameterWorkaround",
                IsVisible = false
            };
            // A converter parameter cannot itself be bound, so the label object is passed instead
            // and its Text holds the current item's IsAudioTrack. It must be added to the layout
            // so it inherits the cell's binding context.
            isAudioTrackLabel.SetBinding(Label.TextProperty, "IsAudioTrack");
            layout.Children.Add(isAudioTrackLabel);

            var sequenceRow = new MetronomeSequenceListRow
            {
                Margin = new Thickness(3, 0, 0, 0)
            };
            // Negated here and bound directly on the marker grid, so exactly one of the two is
            // visible for any item.
            sequenceRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsContainingMarker", converter: (IValueConverter)GetResource("boolNegator")));
            // TwoWay, so a bar number changed in the row is written back to the item; the other
            // row properties only read from it.
            sequenceRow.SetBinding(MetronomeSequenceListRow.BarNumberProperty, "BarNumber", BindingMode.TwoWay);
            sequenceRow.SetBinding(MetronomeSequenceListRow.BeatsPerBarProperty, "MeterNumerator");
            sequenceRow.SetBinding(MetronomeSequenceListRow.BarBaseProperty, "MeterDenominator");
            sequenceRow.SetBinding(MetronomeSequenceListRow.TempoProperty, "Tempo");
            sequenceRow.SetBinding(MetronomeSequenceListRow.LoopsProperty, "LoopCount");
            layout.Children.Add(sequenceRow);

            // Captions take 40% of the width and values 60%, over two equal-height rows.
            var markerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };
            markerGrid.SetBinding(VisualElement.IsVisibleProperty, "IsContainingMarker");

            var barNumberCaption = CreateCaptionLabel("BarNo");
            barNumberCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAudioTrack", converter: (IValueConverter)GetResource("boolNegator")));
            // This caption and the one below share cell (0,0). Their IsAudioTrack bindings are
            // opposite, so only one of them shows at a time: "BarNo" for non-audio items and
            // "MarkerPosition" for audio tracks.
            markerGrid.Children.Add(barNumberCaption, 0, 0);

            var markerPositionCaption = CreateCaptionLabel("MarkerPosition");
            markerPositionCaption.SetBinding(VisualElement.IsVisibleProperty, "IsAudioTrack");
            markerGrid.Children.Add(markerPositionCaption, 0, 0);

            var markerPositionValue = CreateValueLabel();
            markerPositionValue.FontAttributes = FontAttributes.Bold;
            // The seconds value is formatted by the converter, which receives the hidden
            // IsAudioTrack label as its parameter.
            markerPositionValue.SetBinding(Label.TextProperty, new Binding("MarkerPosition", converter: (IValueConverter)GetResource("secondsToTimeString"), converterParameter: isAudioTrackLabel));
            markerGrid.Children.Add(markerPositionValue, 1, 0);

            var markerNameCaption = CreateCaptionLabel("MarkerName");
            markerGrid.Children.Add(markerNameCaption, 0, 1);

            var markerNameValue = CreateValueLabel();
            markerNameValue.SetBinding(Label.TextProperty, "MarkerName");
            markerGrid.Children.Add(markerNameValue, 1, 1);

            layout.Children.Add(markerGrid);

            cell.View = layout;
            return cell;
        }

        /// <summary>
        /// Produces a translated, tail-truncated small caption indented 6 units from the left.
        /// </summary>
        private Label CreateCaptionLabel(string translationKey)
        {
            return new Label
            {
                Text = Translate(translationKey),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = (double)GetResource("LabelSmallFontSize"),
                TextColor = (Color)GetResource("FontAccentedWhite"),
                Margin = new Thickness(6, 0, 0, 0)
            };
        }

        private Label CreateValueLabel()
        {
            return new Label
            {
                FontSize = (double)GetResource("LabelSmallFontSize"),
                TextColor = (Color)GetResource("FontWhite")
            };
        }

        /// <summary>
        /// Runs the translation markup extension directly with no service provider and casts its
        /// result to string.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// Page resources take precedence over application resources. If the key is in neither, the
        /// application dictionary's indexer throws.
        /// </summary>
        private object GetResource(string key)
        {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
