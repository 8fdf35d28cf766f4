/*
 * Keeps the screen on or lets it sleep by setting or clearing the KeepScreenOn flag on the window
 * of the activity captured from ContextHolder at construction. Both calls do nothing if that
 * activity was null. They keep acting on that same activity even if ContextHolder later holds
 * another.
 */
using Android.App;
using Android.Views;
using DroidContextHolder;
using Shared.PlatformComponents.ScreenSleepManager.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.ScreenSleepManager.ScreenSleepManager))]

namespace Shared.PlatformComponents.Droid.ScreenSleepManager
{
    public class ScreenSleepManager : IScreenSleepManager
    {
        private Activity _applicationMainActivity;

        public ScreenSleepManager()
        {
            _applicationMainActivity = ContextHolder.FormsContext;
        }

        public void DisableScreenSleep()
        {
            _applicationMainActivity?.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        public void EnableScreenSleep()
        {
            _applicationMainActivity?.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }
    }
}
