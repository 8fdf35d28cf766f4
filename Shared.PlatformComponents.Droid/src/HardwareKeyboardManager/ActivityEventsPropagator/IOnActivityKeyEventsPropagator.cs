/*
 * Declares events through which an activity passes on hardware key presses and releases, each
 * carrying the Android key code.
 */
using Android.Views;
using System;

namespace Shared.PlatformComponents.Droid.HardwareKeyboardManager.ActivityEventsPropagator
{
    public interface IOnActivityKeyEventsPropagator
    {
        #region Events
        //=================================
        event EventHandler<Android.Views.Keycode> OnKeyPressed;
        event EventHandler<Android.Views.Keycode> OnKeyUnpressed;
        //=================================
        #endregion
    }
}
