/*
 * Displays one achievement as a row whose name, description, reward, image and darkening come from
 * bindable properties that the XAML reads through GridRoot.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PracticeCharts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AchievementRow : ContentView
    {
        /// <summary>
        /// Opacity of a darkened row, used for achievements not achieved yet.
        /// </summary>
        private const double DarkenedRowOpacity = 0.4d;

        /// <summary>
        /// Name and Description have no default value, so they stay null until bound.
        /// </summary>
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(AchievementRow));
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(AchievementRow));
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Welrazo points granted by the achievement, shown as "{0} CP".
        /// </summary>
        public static readonly BindableProperty RewardAmountProperty = BindableProperty.Create(nameof(RewardAmount), typeof(int), typeof(AchievementRow));
        /// <summary>
        /// The int cast succeeds because BindableProperty.Create gives a value type a default of 0.
        /// </summary>
        public int RewardAmount
        {
            get { return (int)GetValue(RewardAmountProperty); }
            set { SetValue(RewardAmountProperty, value); }
        }

        /// <summary>
        /// The callback only runs when the value actually changes. With the default of false,
        /// GridRoot keeps its XAML opacity until IsRowDarkened first becomes true, which sets 0.4.
        /// Setting it back to false then sets the opacity to 1.
        /// </summary>
        public static readonly BindableProperty IsRowDarkenedProperty = BindableProperty.Create(nameof(IsRowDarkened), typeof(bool), typeof(AchievementRow), false,
            propertyChanged: (bindable, oldValue, newValue) => ((AchievementRow)bindable).GridRoot.Opacity = (bool)newValue ? DarkenedRowOpacity : 1d);
        public bool IsRowDarkened
        {
            get { return (bool)GetValue(IsRowDarkenedProperty); }
            set { SetValue(IsRowDarkenedProperty, value); }
        }

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(AchievementRow));
        /// <summary>
        /// ImageSource has no default and stays null until the image is bound.
        /// </summary>
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public AchievementRow()
        {
            InitializeComponent();

            // As in LoopsBrowserRow, only the grid reads this control, so the row's own
            // BindingContext stays the list item.
            GridRoot.BindingContext = this;
        }
    }
}
