/*
 * Keeps the button's background and clip in step with its bindable properties. A change to
 * IsSelected or to either colour recomputes BackgroundColor from all three, so the order in which
 * they are set does not matter. The clip needs the button's size, so it is rebuilt both when
 * CornersRadius changes and on each size allocation. A radius set before the first layout is
 * skipped at that point and applied once a size arrives.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Welrazo.CustomControls
{
    /// <summary>
    /// A tab bar button of the metronome tabs page. Its background follows IsSelected, and its
    /// corners are rounded one by one through a clip, so the bar can round only its outer edge.
    /// </summary>
    public class MetronomeTabButton : Button
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected),
            typeof(bool), typeof(MetronomeTabButton), false, propertyChanged: OnBackgroundPropertyChanged);

        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(nameof(SelectedBackgroundColor),
            typeof(Color), typeof(MetronomeTabButton), Color.Default, propertyChanged: OnBackgroundPropertyChanged);

        public static readonly BindableProperty UnselectedBackgroundColorProperty = BindableProperty.Create(nameof(UnselectedBackgroundColor),
            typeof(Color), typeof(MetronomeTabButton), Color.Default, propertyChanged: OnBackgroundPropertyChanged);

        public static readonly BindableProperty CornersRadiusProperty = BindableProperty.Create(nameof(CornersRadius),
            typeof(CornerRadius), typeof(MetronomeTabButton), default(CornerRadius), propertyChanged: OnCornersRadiusChanged);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }

        public Color UnselectedBackgroundColor
        {
            get => (Color)GetValue(UnselectedBackgroundColorProperty);
            set => SetValue(UnselectedBackgroundColorProperty, value);
        }

        public CornerRadius CornersRadius
        {
            get => (CornerRadius)GetValue(CornersRadiusProperty);
            set => SetValue(CornersRadiusProperty, value);
        }

        public MetronomeTabButton()
        {
            ContentLayout = new ButtonContentLayout(ButtonContentLayout.ImagePosition.Top, 0);
            // The button's own corner rounding and border are zeroed, so the clip alone shapes the
            // corners.
            CornerRadius = 0;
            BorderWidth = 0;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after every size change, because the clip rectangle is built from the current
            // absolute width and height.
            ApplyCornersRadius();
        }

        private static void OnBackgroundPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (MetronomeTabButton)bindable;
            // Reads all three current values, so whichever property fired, the result is the same;
            // until a colour is set, Color.Default is used.
            button.BackgroundColor = button.IsSelected ? button.SelectedBackgroundColor : button.UnselectedBackgroundColor;
        }

        private static void OnCornersRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((MetronomeTabButton)bindable).ApplyCornersRadius();
        }

        private void ApplyCornersRadius()
        {
            // Width and Height are not yet positive before the first layout, so a radius set early
            // is applied later by OnSizeAllocated.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            // The clip covers the full bounds; for example, at 100 by 40 with CornersRadius (20,
            // 0, 20, 0), only the top-left and bottom-left corners are rounded, which rounds just
            // the left edge.
            Clip = new RoundRectangleGeometry(CornersRadius, new Rect(0, 0, Width, Height));
        }
    }
}
