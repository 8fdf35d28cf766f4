/*
 * Builds the feature row in code as a two-column grid: the description takes the remaining width
 * and wraps, and the icon column sizes to the icon. The host sets the bindable properties. The
 * inner controls bind to them with this view as source, so they do not rely on BindingContext.
 * BindingContext stays free for the feature object that is passed to the command.
 */
using System.Windows.Input;
using Welrazo.Helpers;
using Xamarin.Forms;

namespace Welrazo.CustomControls.Licensing
{
    /// <summary>
    /// One feature row of a licence offer: its short description, and an info icon shown only when
    /// a long description exists. Tapping the icon runs InfoIconTappedCommand with the row's
    /// BindingContext (the feature) as parameter.
    /// </summary>
    public class LicenseFeatureView : ContentView
    {
        public static readonly BindableProperty ShortDescriptionProperty = BindableProperty.Create(
            nameof(ShortDescription), typeof(string), typeof(LicenseFeatureView), default(string));

        public string ShortDescription
        {
            get => (string)GetValue(ShortDescriptionProperty);
            set => SetValue(ShortDescriptionProperty, value);
        }

        public static readonly BindableProperty LongDescriptionProperty = BindableProperty.Create(
            nameof(LongDescription), typeof(string), typeof(LicenseFeatureView), default(string));

        public string LongDescription
        {
            get => (string)GetValue(LongDescriptionProperty);
            set => SetValue(LongDescriptionProperty, value);
        }

        public static readonly BindableProperty HasLongDescriptionProperty = BindableProperty.Create(
            nameof(HasLongDescription), typeof(bool), typeof(LicenseFeatureView), false);

        public bool HasLongDescription
        {
            get => (bool)GetValue(HasLongDescriptionProperty);
            set => SetValue(HasLongDescriptionProperty, value);
        }

        public static readonly BindableProperty InfoIconTappedCommandProperty = BindableProperty.Create(
            nameof(InfoIconTappedCommand), typeof(ICommand), typeof(LicenseFeatureView), default(ICommand));

        public ICommand InfoIconTappedCommand
        {
            get => (ICommand)GetValue(InfoIconTappedCommandProperty);
            set => SetValue(InfoIconTappedCommandProperty, value);
        }

        public LicenseFeatureView()
        {
            var descriptionLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Bound with this view as source, so the text follows ShortDescription whatever the
            // BindingContext holds.
            descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(ShortDescription), source: this));

            // The file name is resolved once, here, and assigned directly rather than bound, so
            // the icon keeps the file chosen at construction.
            var infoIcon = new Image
            {
                Source = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_hamburger_help.png")),
                Aspect = Aspect.AspectFit,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center
            };
            // The icon's visibility follows HasLongDescription alone, so the host sets that flag
            // alongside LongDescription; while it is false, the icon is hidden and cannot be
            // tapped.
            infoIcon.SetBinding(IsVisibleProperty, new Binding(nameof(HasLongDescription), source: this));
            // Both InfoIconTappedCommand and BindingContext are read at tap time, so a command set
            // after construction still applies and gets the current feature; with no command set,
            // a tap does nothing.
            infoIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => InfoIconTappedCommand?.Execute(BindingContext))
            });

            // The star column takes all width left after the Auto icon column, so long text wraps
            // in place instead of pushing the icon off the row.
            var grid = new Grid
            {
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grid.Children.Add(descriptionLabel, 0, 0);
            grid.Children.Add(infoIcon, 1, 0);
            Content = grid;
        }
    }
}
