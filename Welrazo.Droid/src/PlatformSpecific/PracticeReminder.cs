/*
 * Schedules and cancels a single practice reminder through AlarmManager, which later sends a
 * broadcast to this app's package with the title and message as extras. Both operations build
 * their PendingIntent in one helper with the same action, package and request code. Android
 * therefore treats them as the same PendingIntent, and Cancel removes the pending alarm. Extras
 * play no part in that match. Scheduling again replaces the earlier alarm, and UpdateCurrent
 * refreshes its extras, so at most one reminder is pending at a time.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Welrazo.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.PracticeReminder))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class PracticeReminder : IPracticeReminder
    {
        /// <summary>
        /// This request code is shared by scheduling and cancelling; a different value would create
        /// a separate PendingIntent that Cancel could not reach.
        /// </summary>
        private const int PendingIntentsRequestCode = 13215;


        public void ScheduleNotification(long futureMilliseconds, string title, string message)
        {
            PendingIntent pendingIntent = CreateNotificationPendingIntent(title, message);
            var alarmManager = (AlarmManager) DroidContextHolder.ContextHolder.FormsContext.GetSystemService(Context.AlarmService);

            // ElapsedRealtime counts from boot, sleep included, so wall-clock changes do not move
            // the reminder; for example, futureMilliseconds = 3,600,000 fires one hour after this
            // call.
            long delayMs = SystemClock.ElapsedRealtime() + futureMilliseconds;
            alarmManager.Set(AlarmType.ElapsedRealtime, delayMs, pendingIntent);		
        }

        public void CancelScheduledNotification()
        {
            // Null text only leaves the extras out, and extras do not affect PendingIntent
            // matching, so this finds the scheduled one.
            PendingIntent pendingIntent = CreateNotificationPendingIntent(null, null);
            var alarmManager = (AlarmManager)DroidContextHolder.ContextHolder.FormsContext.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pendingIntent);
        }

        private PendingIntent CreateNotificationPendingIntent(string title, string message)
        {		
            Intent intent = new Intent("pl.norvotix.welrazo.practicereminder");
            intent.SetPackage(DroidContextHolder.ContextHolder.FormsContext.PackageName);

            if (!string.IsNullOrEmpty(title))
            {
                intent.PutExtra("title", title);
            }

            if (!string.IsNullOrEmpty(message))
            {
                intent.PutExtra("message", message);
            }
            
            // The Immutable flag exists only from API 23 (M) onward, so older versions get
            // UpdateCurrent alone.
            PendingIntentFlags intentFlags = Build.VERSION.SdkInt >= BuildVersionCodes.M
                ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
                : PendingIntentFlags.UpdateCurrent;

            return PendingIntent.GetBroadcast(DroidContextHolder.ContextHolder.FormsContext, PendingIntentsRequestCode, intent, intentFlags);
        }
    }
}
