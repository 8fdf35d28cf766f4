using System;
using Android.Content;
using Android.Views;

namespace Shared.CustomRenderers.Droid.AndroidOverrides
{
    /// <summary>
    /// A SurfaceView that tells its owner when its laid-out size changes, so a video can be
    /// fitted again.
    /// </summary>
    public class SurfaceViewWithSizeChanged : SurfaceView
    {
        public event EventHandler OnSurfaceSizeChanged;

        public SurfaceViewWithSizeChanged(Context context) : base(context)
        {
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            OnSurfaceSizeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
