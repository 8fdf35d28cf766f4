/*
 * Builds the marker-editing dialog in code as a framed grid, with a scrollable form above Cancel,
 * play and Ok buttons. The form shows a bar-number entry, or a slider, time labels and player
 * buttons when IsAudioTrack is true. Values come from bindings, and styles, text and icons come
 * from the helpers below.
 */
using FormsHelper.Controls;
using FormsHelper.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics.CodeAnalysis;
using Shared.CustomRenderers;
using Welrazo.Converters;
using Welrazo.MarkupExtensions;

namespace Welrazo.AnimatedDialogs
{
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Designer control names are not easily changeable")]
    [SuppressMessage("ReSharper", "PossibleNullReferenceException", Justification = "We will not consider binding related issues in this class")]
    public partial class EditMetronomeMarkerDialog : AnimatedDialogBase
    {
        /// <summary>
        /// Kept as a field because it is passed as its own command parameter to PlayerPlayCommand.
        /// </summary>
        private AnimatedButton BtnPlayStopPlayer;

        private void InitializeComponent()
        {
            var boolNegator = new NegateBooleanConverter();
            var secondsToTimeString = new IntSecondsToTimeStringConverter();
            Resources = new ResourceDictionary
            {
                { "boolNegator", boolNegator },
                { "secondsToTimeString", secondsToTimeString }
            };
            Margin = new Thickness(6, 0, 6, 0);

            var frame = new Frame
            {
                Padding = new Thickness(12),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = GetResource<Color>("MetronomeBackground"),
                CornerRadius = 15f,
                BorderColor = GetResource<Color>("MetronomeDarkerSecond")
            };

            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);
            Grid.SetColumnSpan(scrollView, 3);

            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var titleLabel = new Label
            {
                FontSize = GetResource<double>("LabelMediumFontSize"),
                TextColor = GetResource<Color>("FontAccentedWhite"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 24)
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("DialogTitle"));
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumnSpan(titleLabel, 2);
            contentGrid.Children.Add(titleLabel);

            var barNoLabel = new Label
            {
                Text = Translate("BarNo"),
                FontSize = GetResource<double>("LabelMediumFontSize"),
                TextColor = GetResource<Color>("FontAccentedWhite"),
                VerticalOptions = LayoutOptions.Center
            };
            barNoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAudioTrack", converter: boolNegator));
            Grid.SetRow(barNoLabel, 1);
            Grid.SetColumn(barNoLabel, 0);
            contentGrid.Children.Add(barNoLabel);

            var barNoEntry = new Entry
            {
                FontSize = GetResource<double>("LabelMediumFontSize"),
                TextColor = GetResource<Color>("FontAccentedWhite"),
                BackgroundColor = Color.Transparent,
                Keyboard = Keyboard.Numeric
            };
            barNoEntry.SetBinding(Entry.TextProperty, new Binding("MarkerPosition"));
            barNoEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAudioTrack", converter: boolNegator));
            Grid.SetRow(barNoEntry, 1);
            Grid.SetColumn(barNoEntry, 1);
            contentGrid.Children.Add(barNoEntry);

            var audioTrackGrid = new Grid();
            Grid.SetRow(audioTrackGrid, 1);
            Grid.SetColumnSpan(audioTrackGrid, 2);
            audioTrackGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAudioTrack"));
            audioTrackGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            audioTrackGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            audioTrackGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            audioTrackGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            audioTrackGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            audioTrackGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            audioTrackGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            audioTrackGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var trackSlider = new Shared.CustomRenderers.Slider();
            trackSlider.SetValue(Shared.CustomRenderers.Slider.MinimumProperty, 1d);
            trackSlider.SetBinding(Shared.CustomRenderers.Slider.MaximumProperty, new Binding("TrackLength", BindingMode.TwoWay));
            trackSlider.SetBinding(Shared.CustomRenderers.Slider.ValueProperty, new Binding("TrackPosition", BindingMode.TwoWay));
            trackSlider.SetBinding(Shared.CustomRenderers.Slider.TappedCommandProperty, new Binding("SliderTappedCommand"));
            trackSlider.HorizontalOptions = LayoutOptions.FillAndExpand;
            trackSlider.VerticalOptions = LayoutOptions.Start;
            Grid.SetRow(trackSlider, 0);
            Grid.SetColumnSpan(trackSlider, 4);
            trackSlider.Margin = new Thickness(0);
            audioTrackGrid.Children.Add(trackSlider);

            var trackPositionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = GetResource<Color>("FontWhite"),
                FontSize = GetResource<double>("LabelSmallFontSize"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            trackPositionLabel.SetBinding(Label.TextProperty, new Binding("TrackPosition", converter: secondsToTimeString, converterParameter: "true"));
            Grid.SetRow(trackPositionLabel, 1);
            Grid.SetColumn(trackPositionLabel, 0);
            audioTrackGrid.Children.Add(trackPositionLabel);

            var trackLengthLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = GetResource<Color>("FontWhite"),
                FontSize = GetResource<double>("LabelSmallFontSize"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            trackLengthLabel.SetBinding(Label.TextProperty, new Binding("TrackLength", converter: secondsToTimeString, converterParameter: "true"));
            Grid.SetRow(trackLengthLabel, 1);
            Grid.SetColumn(trackLengthLabel, 3);
            audioTrackGrid.Children.Add(trackLengthLabel);

            var rewindButton = new AnimatedButton
            {
                Image = GetThemedIcon("ic_rewind.png"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(rewindButton, 2);
            Grid.SetColumn(rewindButton, 0);
            rewindButton.SetBinding(AnimatedButton.CommandProperty, new Binding("PlayerRewindCommand"));
            rewindButton.BackgroundColor = GetResource<Color>("MetronomeButton");
            audioTrackGrid.Children.Add(rewindButton);

            BtnPlayStopPlayer = new AnimatedButton
            {
                StyleId = "BtnPlayStopPlayer",
                Image = GetThemedIcon("ic_play.png"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(BtnPlayStopPlayer, 2);
            Grid.SetColumn(BtnPlayStopPlayer, 1);
            BtnPlayStopPlayer.SetBinding(AnimatedButton.CommandProperty, new Binding("PlayerPlayCommand"));
            BtnPlayStopPlayer.SetValue(AnimatedButton.CommandParameterProperty, BtnPlayStopPlayer);
            BtnPlayStopPlayer.BackgroundColor = GetResource<Color>("MetronomeButton");
            audioTrackGrid.Children.Add(BtnPlayStopPlayer);

            var forwardButton = new AnimatedButton
            {
                Image = GetThemedIcon("ic_forward.png"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(forwardButton, 2);
            Grid.SetColumn(forwardButton, 2);
            forwardButton.SetBinding(AnimatedButton.CommandProperty, new Binding("PlayerForwardCommand"));
            forwardButton.BackgroundColor = GetResource<Color>("MetronomeButton");
            audioTrackGrid.Children.Add(forwardButton);

            var addMarkerButton = new AnimatedButton
            {
                Image = GetThemedIcon("ic_add_marker.png"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(addMarkerButton, 2);
            Grid.SetColumn(addMarkerButton, 3);
            addMarkerButton.SetBinding(AnimatedButton.CommandProperty, new Binding("SetMarkerForAudioTrackCommand"));
            addMarkerButton.BackgroundColor = GetResource<Color>("MetronomeButton");
            audioTrackGrid.Children.Add(addMarkerButton);

            var markerPositionLabel = new Label
            {
                Text = Translate("MarkerPosition"),
                FontSize = GetResource<double>("LabelMediumFontSize"),
                TextColor = GetResource<Color>("FontAccentedWhite"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 12, 0, 0)
            };
            Grid.SetRow(markerPositionLabel, 3);
            Grid.SetColumn(markerPositionLabel, 0);
            Grid.SetColumnSpan(markerPositionLabel, 2);
            audioTrackGrid.Children.Add(markerPositionLabel);

            var markerPositionValueLabel = new Label
            {
                FontSize = GetResource<double>("LabelMediumFontSize"),
                TextColor = GetResource<Color>("FontAccentedWhite"),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 12, 0, 0)
            };
            markerPositionValueLabel.SetBinding(Label.TextProperty, new Binding("MarkerPosition", converter: secondsToTimeString, converterParameter: "true"));
            Grid.SetRow(markerPositionValueLabel, 3);
            Grid.SetColumn(markerPositionValueLabel, 3);
            var positionTap = new TapGestureRecognizer();
            positionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CurrentPositionTappedCommand"));
            markerPositionValueLabel.GestureRecognizers.Add(positionTap);
            audioTrackGrid.Children.Add(markerPositionValueLabel);

            contentGrid.Children.Add(audioTrackGrid);

            var markerNameLabel = new Label
            {
                Text = Translate("MarkerName"),
                FontSize = GetResource<double>("LabelMediumFontSize"),
                TextColor = GetResource<Color>("FontAccentedWhite"),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 12, 0, 0)
            };
            Grid.SetRow(markerNameLabel, 2);
            Grid.SetColumnSpan(markerNameLabel, 2);
            contentGrid.Children.Add(markerNameLabel);

            var markerNameEntry = new Entry
            {
                BackgroundColor = Color.Transparent,
                TextColor = GetResource<Color>("FontAccentedWhite"),
                FontSize = GetResource<double>("LabelMediumFontSize"),
                Keyboard = Keyboard.Text
            };
            markerNameEntry.SetBinding(Entry.TextProperty, new Binding("MarkerName"));
            Grid.SetRow(markerNameEntry, 3);
            Grid.SetColumnSpan(markerNameEntry, 2);
            markerNameEntry.Focused += BottomEntryFocused;
            markerNameEntry.Unfocused += BottomEntryUnfocused;
            contentGrid.Children.Add(markerNameEntry);

            scrollView.Content = contentGrid;
            mainGrid.Children.Add(scrollView);

            var cancelButton = new AnimatedButton
            {
                Text = Translate("Cancel"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(cancelButton, 1);
            Grid.SetColumn(cancelButton, 0);
            cancelButton.Clicked += OnCancelButtonClicked;
            cancelButton.TextColor = GetResource<Color>("FontWhite");
            cancelButton.FontSize = GetResource<double>("ButtonMediumFontSize");
            cancelButton.BackgroundColor = GetResource<Color>("MetronomeButton");
            mainGrid.Children.Add(cancelButton);

            var playMarkerButton = new AnimatedButton
            {
                Image = GetThemedIcon("ic_play.png"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(playMarkerButton, 1);
            Grid.SetColumn(playMarkerButton, 1);
            playMarkerButton.Clicked += OnPlayMarkerButtonClicked;
            playMarkerButton.BackgroundColor = GetResource<Color>("MetronomeButton");
            mainGrid.Children.Add(playMarkerButton);

            var okButton = new AnimatedButton
            {
                Text = Translate("Ok"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(okButton, 1);
            Grid.SetColumn(okButton, 2);
            okButton.Clicked += OnOkButtonClicked;
            okButton.TextColor = GetResource<Color>("FontWhite");
            okButton.FontSize = GetResource<double>("ButtonMediumFontSize");
            okButton.BackgroundColor = GetResource<Color>("MetronomeButton");
            mainGrid.Children.Add(okButton);

            frame.Content = mainGrid;
            Content = frame;
        }

        private T GetResource<T>(string key)
        {
            object value;
            // The dialog's own dictionary holds only the two converters, so style keys such as
            // "MetronomeBackground" fall through to the application resources.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
        }

        private static FileImageSource GetThemedIcon(string fileName)
        {
            return (FileImageSource)((IMarkupExtension)new GetIconFileNameForThemeExtension { FileName = fileName }).ProvideValue(null);
        }
    }
}
