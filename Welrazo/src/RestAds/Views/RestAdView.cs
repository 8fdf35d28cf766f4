/*
 * Builds a banner for one stored ad, entirely in the constructor: the ad's hex colours are parsed,
 * its titles and texts become stacked labels beside an icon, and a tap anywhere becomes the Tapped
 * event. Nothing is updated afterwards, so a changed ad needs a new view.
 */
using System;
using Welrazo.RestAds.Models;
using Xamarin.Forms;

namespace Welrazo.RestAds.Views
{
    /// <summary>
    /// The banner of one ad: its icon beside its titles and texts, in the ad's colours. A tap
    /// anywhere on it raises Tapped.
    /// </summary>
    public class RestAdView : ContentView
    {
        public event EventHandler Tapped;

        public AdConfiguration AdConfiguration { get; }

        /// <summary>
        /// The icon may be null for an ad without one.
        /// </summary>
        public RestAdView(AdConfiguration adConfiguration, ImageSource icon)
        {
            AdConfiguration = adConfiguration;
            BackgroundColor = Color.FromHex(adConfiguration.BackgroundColorHex);

            var textsLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Titles go in first, bold and in the title colour, so they sit above the plain texts
            // that follow.
            AddLabels(textsLayout, adConfiguration.TitlesPercentsSeparated, Color.FromHex(adConfiguration.TitleFontColorHex), FontAttributes.Bold);
            AddLabels(textsLayout, adConfiguration.TextsPercentsSeparated, Color.FromHex(adConfiguration.TextFontColorHex), FontAttributes.None);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(4),
                Children =
                {
                    new Image
                    {
                        // A null icon still leaves the Image and its requested size in the row, so
                        // the texts keep their place.
                        Source = icon,
                        Aspect = Aspect.AspectFit,
                        WidthRequest = adConfiguration.IconWidth,
                        HeightRequest = adConfiguration.IconHeight,
                        VerticalOptions = LayoutOptions.Center
                    },
                    textsLayout
                }
            };

            // The recognizer sits on the view itself, so taps on the icon, a label or the
            // background all raise Tapped; with no subscriber nothing happens.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Tapped?.Invoke(this, EventArgs.Empty))
            });
        }

        /// <summary>
        /// One label per non-empty part of the separated text.
        /// </summary>
        private static void AddLabels(StackLayout layout, string percentsSeparatedText, Color textColor, FontAttributes fontAttributes)
        {
            if (string.IsNullOrEmpty(percentsSeparatedText))
            {
                return;
            }

            // RemoveEmptyEntries skips the gaps left by doubled or trailing separators: "A",
            // separator, separator, "B" gives two labels, each cut at its end rather than wrapped.
            foreach (string text in percentsSeparatedText.Split(new[] { Constants.PercentsSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                layout.Children.Add(new Label
                {
                    Text = text,
                    TextColor = textColor,
                    FontAttributes = fontAttributes,
                    LineBreakMode = LineBreakMode.TailTruncation
                });
            }
        }
    }
}
