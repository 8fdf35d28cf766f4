/*
 * Declares two calls that turn the screen's sleep off and back on.
 */
namespace Shared.PlatformComponents.ScreenSleepManager.Interfaces
{
    public interface IScreenSleepManager
    {
        void DisableScreenSleep();

        void EnableScreenSleep();
    }
}
