using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;

namespace Shared.PlatformComponents.Droid.GenericTasksLauncher
{
    /// <summary>
    /// Draws a view into a bitmap of the given size, painting over the solid color.
    /// </summary>
    public class ViewScreenshotTaker : IViewScreenshotTaker
    {
        private Bitmap GetBitmapFromView(Android.Views.View nativeView, Color backgroundColor, int width, int height)
        {
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);

            var pageBackgroundDrawable = nativeView.Background;

            // Fills the color first so transparent areas of the background and the view show it.
            canvas.DrawColor(backgroundColor);

            if (pageBackgroundDrawable != null)
            {
                pageBackgroundDrawable.Draw(canvas);
            }

            // The view draws on top of its own background, which is drawn again explicitly first.
            nativeView.Draw(canvas);
            return bitmap;
        }
    }
}
