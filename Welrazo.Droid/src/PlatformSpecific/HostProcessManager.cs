/*
 * Ends the app at once by killing the current process through its own process id, so anything not
 * yet saved is lost.
 */
using Android.OS;
using Welrazo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.HostProcessManager))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class HostProcessManager : IHostProcessManager
    {
        public void TerminateHostProcess()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
