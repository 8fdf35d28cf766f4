/*
 * Starts and stops an Android service for the metronome by sending intents that carry this app's
 * package name, and passes stop requests raised from that service's notification on to shared
 * code. StartStopService keeps a private flag and uses it to choose between starting and stopping.
 * The flag changes only inside that method, so calling StartService or StopService directly leaves
 * it out of step. The three notification text properties are read when StartService builds its
 * intent, so they must be set before starting.
 */
using Android.Content;
using Welrazo.Droid.Services;
using Welrazo.Interfaces;
using System;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.ForegroundMetronomeService))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class ForegroundMetronomeService : IForegroundMetronomeService
    {
        private bool _isWorking;


        public string NotificationTitle { get; set; }
        public string NotificationContent { get; set; }
        public string NotificationActionContent { get; set; }
        public event EventHandler OnStoppedFromSystemNotification;


        public ForegroundMetronomeService()
        {
            _isWorking = false;
            // This subscription is how a stop triggered from the notification reaches listeners of
            // OnStoppedFromSystemNotification.
            MetronomeService.OnStoppedFromNotification += MetronomeService_OnStoppedFromNotification;
        }
        public void StartStopService()
        {
            if (!_isWorking)
            {
                this.StartService();
                _isWorking = true;
            }
            else
            {
                this.StopService();
                _isWorking = false;
            }
        }

        public void StartService()
        {
            Intent serviceIntent = new Intent("pl.norvotix.welrazo.foregroundservice");
            // Setting the package limits delivery to a service inside this app.
            serviceIntent.SetPackage(DroidContextHolder.ContextHolder.FormsContext.PackageName);
            serviceIntent.PutExtra("NotificationTitle", NotificationTitle);
            serviceIntent.PutExtra("NotificationContent", NotificationContent);
            serviceIntent.PutExtra("NotificationActionContent", NotificationActionContent);
            DroidContextHolder.ContextHolder.FormsContext.StartService(serviceIntent);
        }

        public void StopService()
        {
            // The action and package match the intent from StartService, so Android stops that
            // same service; extras are not needed to stop it.
            Intent serviceIntent = new Intent("pl.norvotix.welrazo.foregroundservice");
            serviceIntent.SetPackage(DroidContextHolder.ContextHolder.FormsContext.PackageName);
            DroidContextHolder.ContextHolder.FormsContext.StopService(serviceIntent);
        }

        private void MetronomeService_OnStoppedFromNotification(object sender, EventArgs e)
        {
            // The original sender and args are passed on unchanged.
            OnStoppedFromSystemNotification?.Invoke(sender, e);
        }
    }
}
