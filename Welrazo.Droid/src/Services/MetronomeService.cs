/*
 * Runs the metronome as a foreground service with a notification that opens FormsActivity and
 * carries a stop button. OnCreate registers a broadcast receiver for the stop action.
 * OnStartCommand reads the notification texts from intent extras, creates the channel on API 26
 * and later, and starts the foreground state. Pressing stop only raises the static
 * OnStoppedFromNotification event, so subscribers decide what happens next. OnTaskRemoved and
 * OnDestroy leave the foreground state and delete the channel.
 */
using Android.Content;
using Android.App;
using Android.OS;

using Welrazo.Droid.BroadcastReceivers;

using DroidContextHolder;

namespace Welrazo.Droid.Services
{
    /// <summary>
    /// Not exported, so other apps cannot start it despite the intent filter.
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[] { "pl.norvotix.welrazo.foregroundservice" })]
    public class MetronomeService : Service
    {
        // Created on each start from API 26 and deleted again on task removal and on destroy.
        const string OreoNotificationChannelId = "welrazo.notification.click";
        const string OreoNotificationChannelName = "Welrazo click";
        // Shared by the activity and broadcast pending intents; these are different kinds, so they
        // do not replace each other.
        const int PendingIntentsRequestCode = 13215;

        private MetronomeServiceBroadcastReceiver _notificationStopActionReceiver;

        // Fetched on each access and may be null, hence the checks where it is used.
        private NotificationManager NotificationManager => this.GetSystemService(Context.NotificationService) as NotificationManager;

        // Started only, never bound.
        public override IBinder OnBind(Intent intent) => null;

        // Static so subscribers need no service instance; handlers stay referenced until they
        // unsubscribe.
        public static event System.EventHandler OnStoppedFromNotification;

        #region Public methods

        // A null intent returns NotSticky without starting the foreground state. Otherwise
        // RedeliverIntent makes the system restart the service with the same extras after it is
        // killed. Missing extras arrive as null texts.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent is null)
            {
                return StartCommandResult.NotSticky;
            }
            else
            {
                string notificationTitle = intent.GetStringExtra("NotificationTitle");
                string notificationContent = intent.GetStringExtra("NotificationContent");
                string notificationActionContent = intent.GetStringExtra("NotificationActionContent");

                Intent resultIntent = new Intent(ContextHolder.FormsContext, typeof(FormsActivity));
                // The Immutable flag is set only from API 23, where it exists.
                PendingIntent pendingIntent = PendingIntent.GetActivity(ContextHolder.FormsContext, PendingIntentsRequestCode, resultIntent, Build.VERSION.SdkInt >= BuildVersionCodes.M ? PendingIntentFlags.Immutable : 0);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    CreateOreoNotificationChannel();
                }

                Notification notification = CreateNotification(pendingIntent, notificationTitle, notificationContent, notificationActionContent);

                // The fixed id means repeated starts replace the same notification.
                StartForeground(12351, notification);

                return StartCommandResult.RedeliverIntent;
            }
        }

        // The receiver lives as long as the service and is unregistered in OnDestroy.
        public override void OnCreate()
        {
            base.OnCreate();

            _notificationStopActionReceiver = new MetronomeServiceBroadcastReceiver();
            _notificationStopActionReceiver.OnBroadcastReceived += NotificationStopActionReceiver_OnBroadcastReceived;

            RegisterReceiver(_notificationStopActionReceiver, new IntentFilter("pl.norvotix.welrazo.stopforegroundservice"));
        }

        // The receiver passes the action string; only the stop action raises the event, with the
        // receiver as sender.
        private void NotificationStopActionReceiver_OnBroadcastReceived(object sender, string e)
        {
            if (e == "pl.norvotix.welrazo.stopforegroundservice")
            {
                MetronomeService.OnStoppedFromNotification?.Invoke(sender, new System.EventArgs());
            }
        }

        // Removing the app's task ends the service and its notification; StopSelf then leads to
        // OnDestroy, which repeats the foreground stop and channel deletion.
        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);

            StopForeground(true);
            StopSelf();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager?.DeleteNotificationChannel(OreoNotificationChannelId);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            UnregisterReceiver(_notificationStopActionReceiver);

            StopForeground(true);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager?.DeleteNotificationChannel(OreoNotificationChannelId);
            }
        }
        #endregion

        #region Private methods
        // Low importance, with no lights or vibration, shown in full on the lock screen.
        private void CreateOreoNotificationChannel()
        {
            if (NotificationManager != null)
            {
                NotificationChannel chan1 = new NotificationChannel(OreoNotificationChannelId, OreoNotificationChannelName, NotificationImportance.Low);
                chan1.EnableLights(false);
                chan1.EnableVibration(false);
                chan1.LockscreenVisibility = NotificationVisibility.Public;
                NotificationManager.CreateNotificationChannel(chan1);
            }
        }


        // The stop button broadcasts the action OnCreate listens for. The channel id is set only
        // on API 26 and later, and the button is added only from Lollipop.
        private Notification CreateNotification(PendingIntent pendingIntent, string title, string content, string actionContent)
        {
            Intent intent = new Intent("pl.norvotix.welrazo.stopforegroundservice");
            PendingIntent pendingActionIntent = PendingIntent.GetBroadcast(ContextHolder.FormsContext, PendingIntentsRequestCode, intent, Build.VERSION.SdkInt >= BuildVersionCodes.M ? PendingIntentFlags.Immutable : 0);
            Notification.Action actionStopMetronome = new Notification.Action(2131165666, actionContent, pendingActionIntent);

            Notification.Builder builder = new Notification.Builder(ContextHolder.FormsContext)
                .SetContentTitle(title)
                .SetContentText(content)
                .SetSmallIcon(2131165600)
                .SetContentIntent(pendingIntent);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetChannelId(OreoNotificationChannelId);
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                builder.AddAction(actionStopMetronome);
            }

            return builder.Build();
        }
        #endregion
    }
}
