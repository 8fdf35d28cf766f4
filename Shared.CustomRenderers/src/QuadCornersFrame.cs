/*
 * Declares a Frame with a per-corner radius property, CornersRadius. The constructor sets the
 * frame's own single CornerRadius to zero, so only the per-corner value carries rounding.
 */
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class QuadCornersFrame : Frame
    {
        public QuadCornersFrame() : base()
        {
            CornerRadius = 0;
        }

        public static readonly BindableProperty CornersRadiusProperty = BindableProperty.Create(
            nameof(CornersRadius),
            typeof(CornerRadius),
            typeof(QuadCornersFrame),
            defaultValue: default);

        public CornerRadius CornersRadius
        {
            get => (CornerRadius)GetValue(CornersRadiusProperty);
            set => SetValue(CornersRadiusProperty, value);
        }
    }
}
