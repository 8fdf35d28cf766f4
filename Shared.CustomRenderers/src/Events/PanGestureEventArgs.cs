/*
 * Immutable event data for a pan gesture: its phase plus X and Y, all set once by the constructor.
 */
using System;
using Shared.CustomRenderers.Enums;

namespace Shared.CustomRenderers.Events
{
    public class PanGestureEventArgs : EventArgs
    {
        public PanGestureMotion GestureMotion {get;}
        public double X { get; }
        public double Y { get; }

        public PanGestureEventArgs(PanGestureMotion gestureMotion, double x, double y)
        {
            GestureMotion = gestureMotion;
            X = x;
            Y = y;
        }
    }
}
