/*
 * Shows one long toast at a time on the Forms activity: ShowToast cancels the previous toast
 * before making a new one. Both methods post their work through Device.BeginInvokeOnMainThread, so
 * they can be called from any thread.
 */
using System;
using Android.Widget;
using DroidContextHolder;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.GenericTasksLauncher.ToastDisplayer))]

namespace Shared.PlatformComponents.Droid.GenericTasksLauncher
{
    public class ToastDisplayer : IToastDisplayer
    {
        /// <summary>
        /// Holds the last toast shown so a later call can cancel it; it is only touched inside the
        /// main-thread callbacks.
        /// </summary>
        private Android.Widget.Toast _toast;
        public void ShowToast(string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Failures while creating or showing the toast are ignored.
                try
                {
                    _toast?.Cancel(); //Cancel other ongoing toasts if exist
                    _toast = Android.Widget.Toast.MakeText(ContextHolder.FormsContext, text, ToastLength.Long);
                    _toast.Show();
                }
                catch (Exception)
                {
                }
                    
            });
        }
        public void HideToastIfVisible()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _toast?.Cancel(); //Cancel other ongoing toasts if exist
            });
        }
    }
}
