using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.Metronomes
{
    /// <summary>
    /// One metronome tile of MetronomePreviousNext. The grid sets TileColor by name to mark the
    /// current metronome, so the tile paints its own background with it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomePreviousNextTile : ContentView
    {
        public static readonly BindableProperty OrderNumberProperty =
            BindableProperty.Create(nameof(OrderNumber), typeof(string), typeof(MetronomePreviousNextTile), string.Empty);

        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(MetronomePreviousNextTile), string.Empty);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description), typeof(string), typeof(MetronomePreviousNextTile), string.Empty);

        public static readonly BindableProperty TileColorProperty =
            BindableProperty.Create(nameof(TileColor), typeof(Color), typeof(MetronomePreviousNextTile), Color.Transparent,
                propertyChanged: (bindable, oldValue, newValue) => ((MetronomePreviousNextTile)bindable).GridRoot.BackgroundColor = (Color)newValue);

        public string OrderNumber
        {
            get => (string)GetValue(OrderNumberProperty);
            set => SetValue(OrderNumberProperty, value);
        }

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public Color TileColor
        {
            get => (Color)GetValue(TileColorProperty);
            set => SetValue(TileColorProperty, value);
        }

        public MetronomePreviousNextTile()
        {
            InitializeComponent();
            // The labels bind to the tile's own properties, while the tile itself keeps the
            // metronome model the grid gives it as BindingContext.
            GridRoot.BindingContext = this;
        }
    }
}
