/*
 * Declares scheduling one reminder some milliseconds ahead, and cancelling the scheduled one.
 */
namespace Welrazo.Interfaces
{ 
    public interface IPracticeReminder
    {
        void ScheduleNotification(long futureMilliseconds, string title, string message);

        void CancelScheduledNotification();
    }
}
