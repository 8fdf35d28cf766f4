/*
 * Declares an otherwise empty view whose InvokeOnPanned method raises OnPanned, packaging the
 * motion and the x, y coordinates into PanGestureEventArgs.
 */
using System;
using Shared.CustomRenderers.Events;
using Shared.CustomRenderers.Enums;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class PanGesturePlane : View
    {
        public PanGesturePlane() : base()
        {
        }

        public event EventHandler<PanGestureEventArgs> OnPanned;

        public void InvokeOnPanned(PanGestureMotion motion, float x, float y)
        {
            OnPanned?.Invoke(this, new PanGestureEventArgs(motion, x, y));
        }
    }
}
