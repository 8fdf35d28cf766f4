/*
 * Builds the offline-mode settings page, which shows purchasable options and the features covered
 * by the current license. The constructor refreshes the shared static OfflineModeLicenseState,
 * binds the purchase options list to a card template built in code, then binds the feature list.
 * If the license has not yet come from the web service, a background task fetches it when online
 * and swaps the feature template on the UI thread. Tapping the options area reloads the license
 * before opening the licensing options popup.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Shared.CustomRenderers;
using Welrazo.CustomControls;
using Welrazo.Models;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineModeSettings : ContentPage
    {
        /// <summary>
        /// InitializeComponent has to run first because it creates the named controls
        /// PurchaseOptionsList and FeatureList that the two loaders assign to; calling them earlier
        /// would hit null references.
        /// </summary>
        public OfflineModeSettings()
        {
            InitializeComponent();
            // Renew runs before both loaders, so the purchase options and features they read come
            // from the renewed state.
            OfflineModeLicenseState.Renew();
            LoadPurchaseOptions();
            LoadFeaturesToDisplay();
        }

        private void LoadFeaturesToDisplay()
        {
            // The page's binding context is the feature collection itself, so bindings declared in
            // XAML resolve against it.
            BindingContext = OfflineModeLicenseState.Features;

            if (!OfflineModeLicenseState.LicenseWasLoadedFromWebService)
            {
                // The web call runs on a thread-pool task so the constructor does not wait on the
                // network. Connectivity is checked inside the task, and there is no offline
                // branch, so when offline the template set below stays in place.
                Task.Run(async () =>
                {
                    if (InternetConnectionState.IsConnected)
                    {
                        await OfflineModeLicenseState.LoadLicenseFromWebserviceAsync();
                        // This code runs off the UI thread, so the template change is marshalled
                        // to the main thread. It reads IsConnected again at that moment rather
                        // than reusing the earlier check.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => FeatureList.ItemTemplate = OfflineModeLicenseState.GetFeatureItemTemplate(InternetConnectionState.IsConnected));
                    }
                });
            }

            // This runs without waiting for the background task, so the list first shows the
            // template for the current connectivity, which the task may later replace.
            FeatureList.ItemTemplate = OfflineModeLicenseState.GetFeatureItemTemplate(InternetConnectionState.IsConnected);
        }

        /// <summary>
        /// Builds each purchase option as a rounded card; the item template is called once per
        /// element of PurchaseOptions, and that element becomes the binding context for the named
        /// properties below.
        /// </summary>
        private void LoadPurchaseOptions()
        {
            PurchaseOptionsList.ItemsSource = OfflineModeLicenseState.PurchaseOptions;
            PurchaseOptionsList.ItemTemplate = new DataTemplate(() =>
            {
                Grid outerGrid = new Grid();

                Frame optionFrame = new Frame
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(6, 0, 6, 0),
                    BackgroundColor = (Color)Application.Current.Resources["MetronomeDarkerSecond"],
                    CornerRadius = 16
                };

                Grid optionGrid = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition() { Height = GridLength.Star },
                        new RowDefinition() { Height = GridLength.Auto },
                    }
                };

                // The gradient is hidden on iOS, where only the frame's flat background shows;
                // spanning both rows puts it behind the text and the price offers.
                GradientBox gradientBox = new GradientBox
                {
                    StartColor = (Color)Application.Current.Resources["MetronomeDarkerSecond"],
                    EndColor = (Color)Application.Current.Resources["PrimaryDark"],
                    IsVisible = Device.RuntimePlatform != Device.iOS
                };
                Grid.SetRowSpan(gradientBox, 2);

                StackLayout productInfoLayout = new StackLayout
                {
                    Spacing = 0
                };
                Grid.SetRow(productInfoLayout, 0);

                Label productNameLabel = new Label
                {
                    Margin = new Thickness(12, 6, 12, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = (double)Application.Current.Resources["LabelMediumLargeFontSize"],
                    TextColor = (Color)Application.Current.Resources["FontAccentedWhite"]
                };
                productNameLabel.SetBinding(Label.TextProperty, "ProductNameHeader");

                Label productDetailsLabel = new Label
                {
                    Margin = new Thickness(12, 0, 12, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = (double)Application.Current.Resources["LabelLargeFontSize"],
                    TextColor = (Color)Application.Current.Resources["FontAccentedWhite"]
                };
                productDetailsLabel.SetBinding(Label.TextProperty, "ProductNameDetails");

                Label marketingTextLabel = new Label
                {
                    Margin = new Thickness(3, 6, 3, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = (double)Application.Current.Resources["LabelSmallFontSize"],
                    TextColor = (Color)Application.Current.Resources["FontAccentedWhite"],
                    FontAttributes = FontAttributes.Italic
                };
                marketingTextLabel.SetBinding(Label.TextProperty, "MarketingText");

                StackLayout featuresLayout = new StackLayout();

                // Each entry in an option's Features list gets a two-column row; the description
                // goes in the second column, so the fixed 50-unit first column acts as a leading
                // indent.
                BindableLayout.SetItemTemplate(featuresLayout, new DataTemplate(() =>
                {
                    Grid g = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition() { Width = new GridLength(50) },
                            new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        },
                        ColumnSpacing = 12
                    };

                    Label featureDescriptionLabel = new Label
                    {
                        FontAttributes = FontAttributes.None,
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = Color.White,
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    featureDescriptionLabel.SetBinding(Label.TextProperty, "Description");
                    g.Children.Add(featureDescriptionLabel, 1, 0);

                    return g;
                }));

                featuresLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Features");

                // The scroll view lets a long feature list scroll inside the card instead of
                // stretching it.
                ScrollView featureScrollView = new ScrollView
                {
                    Margin = new Thickness(12, 18, 12, 0),
                    Content = featuresLayout
                };

                StackLayout priceOffersLayout = new StackLayout
                {
                    Margin = new Thickness(12, 9, 12, 6)
                };
                Grid.SetRow(priceOffersLayout, 1);
                priceOffersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "PriceOffers");

                productInfoLayout.Children.Add(productNameLabel);
                productInfoLayout.Children.Add(productDetailsLabel);
                productInfoLayout.Children.Add(marketingTextLabel);
                productInfoLayout.Children.Add(featureScrollView);

                // The gradient is added first so it is drawn beneath the content added after it in
                // the same grid.
                optionGrid.Children.Add(gradientBox);
                optionGrid.Children.Add(productInfoLayout);
                optionGrid.Children.Add(priceOffersLayout);

                optionFrame.Content = optionGrid;
                outerGrid.Children.Add(optionFrame);

                return outerGrid;
            });
        }

        /// <summary>
        /// Event handlers are the place where async void is expected; the license is reloaded first
        /// so the popup reflects any purchase made since the page opened.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_Options(object sender, EventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // poll for new licensing information first in case of purchase
                await OfflineModeLicenseState.LoadLicenseFromWebserviceAsync();

                // The popup is pushed only after the license load has finished, so it never opens
                // with license data from before that reload.
                await PopupNavigation.Instance.PushAsync(new Licensing_Options());
            });
        }
    }
}
