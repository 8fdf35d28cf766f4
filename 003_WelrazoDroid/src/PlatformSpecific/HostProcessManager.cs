using Android.OS;
using Welrazo.Interfaces;

namespace Welrazo.Droid.PlatformSpecific
{
    public class HostProcessManager : IHostProcessManager
    {
        /// <summary>
        /// Kills the whole process at once; no lifecycle callbacks or pending writes run
        /// afterwards.
        /// </summary>
        public void TerminateHostProcess()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
