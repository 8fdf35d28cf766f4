/*
 * Posts the practice reminder notification when the reminder broadcast arrives. OnReceive reads
 * the title and message extras, builds a pending intent that opens FormsActivity, ensures the
 * notification channel exists on Android 8.0 and later, then posts the notification. The
 * notification id is always 0, so a new reminder replaces one that is still shown.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace Welrazo.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new[] { "pl.norvotix.welrazo.practicereminder" })]
    public class PracticeReminderBroadcastReceiver : BroadcastReceiver
    {
        private const string OreoNotificationChannelId = "welrazo.notification.reminder";
        private const string OreoNotificationChannelName = "Welrazo reminder";
        private const int PendingIntentsRequestCode = 13215;

        public override void OnReceive(Context context, Intent intent)
        {
            var title = intent.GetStringExtra("title");
            var message = intent.GetStringExtra("message");

            var appLaunchIntent = new Intent(context, typeof(FormsActivity));
            // The Immutable flag is only added from Android 6.0, the first level that has it, and
            // CancelCurrent drops any earlier pending intent with this request code before the new
            // one is made.
            var contentIntent = PendingIntent.GetActivity(context, PendingIntentsRequestCode, appLaunchIntent,
                Build.VERSION.SdkInt < BuildVersionCodes.M ? PendingIntentFlags.CancelCurrent : PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateOreoNotificationChannel(context);
            }

            var builder = new Notification.Builder(context)
                            .SetContentTitle(title)
                            .SetContentText(message)
                            .SetAutoCancel(true)
                            .SetSmallIcon(Resource.Drawable.ic_stat_remote)
                            .SetContentIntent(contentIntent);

            // From Android 8.0 a notification without a channel id is not shown, so the channel
            // created above is assigned here.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetChannelId(OreoNotificationChannelId);
            }

            NotificationManagerCompat.From(context).Notify(0, builder.Build());
        }

        private void CreateOreoNotificationChannel(Context context)
        {
            var notificationManager = context?.GetSystemService(Context.NotificationService) as NotificationManager;

            if (notificationManager != null)
            {
                // Low importance with lights and vibration off keeps the reminder quiet, and
                // re-creating the channel on each reminder leaves an existing channel's importance
                // unchanged.
                var notificationChannel = new NotificationChannel(OreoNotificationChannelId, OreoNotificationChannelName, NotificationImportance.Low);
                notificationChannel.EnableLights(false);
                notificationChannel.EnableVibration(false);
                notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }
    }
}
