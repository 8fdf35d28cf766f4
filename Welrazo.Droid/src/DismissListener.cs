/*
 * Ends the whole app process as soon as the dialog it listens to is dismissed.
 */
using System;
using Android.Content;
using Android.OS;

namespace Welrazo.Droid
{
    public class DismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
    {
        public void OnDismiss(IDialogInterface dialog)
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
