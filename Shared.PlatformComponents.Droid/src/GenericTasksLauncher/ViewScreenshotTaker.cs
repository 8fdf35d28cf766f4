/*
 * Renders a Forms element's native Android view into PNG bytes. TakeScreenshot finds the
 * renderer's view and converts the element's size to pixels. It then passes that size and a
 * background colour to GetBitmapFromView, which paints the colour, the view's background drawable
 * and the view onto a new bitmap.
 */
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.GenericTasksLauncher.ViewScreenshotTaker))]

namespace Shared.PlatformComponents.Droid.GenericTasksLauncher
{
    public class ViewScreenshotTaker : IViewScreenshotTaker
    {
        /// <summary>
        /// Returns the element's rendered view as PNG bytes, at its laid-out size in pixels, or
        /// null when the element has no renderer yet.
        /// </summary>
        public byte[] TakeScreenshot(Xamarin.Forms.VisualElement visualElement, Xamarin.Forms.Color? backgroundColor = null)
        {
            var nativeView = Platform.GetRenderer(visualElement)?.View;
            if (nativeView == null)
            {
                return null;
            }

            var density = nativeView.Context.Resources.DisplayMetrics.Density;
            var color = (backgroundColor ?? Xamarin.Forms.Color.Transparent).ToAndroid();
            // Width and Height are in Forms units and are scaled by the screen density: 200 by 100
            // at density 2.75 gives 550 by 275 pixels. A size of zero or less leads to a
            // non-positive dimension, which CreateBitmap rejects.
            var bitmap = GetBitmapFromView(nativeView, color, (int)(visualElement.Width * density), (int)(visualElement.Height * density));
            using (var stream = new MemoryStream())
            {
                // PNG is lossless, so the quality value of 100 does not change the output.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return stream.ToArray();
            }
        }

        private Bitmap GetBitmapFromView(Android.Views.View nativeView, Color backgroundColor, int width, int height)
        {
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);

            var pageBackgroundDrawable = nativeView.Background;

            // Painting order matters, because each layer goes over the last: fill colour, then
            // Background drawable, then the view itself. With the default transparent fill, pixels
            // that nothing covers stay transparent.
            canvas.DrawColor(backgroundColor);

            if (pageBackgroundDrawable != null)
            {
                pageBackgroundDrawable.Draw(canvas);
            }

            nativeView.Draw(canvas);
            return bitmap;
        }
    }
}
