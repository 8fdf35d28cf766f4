/*
 * Hands out a new, independently configured notification manager on each call.
 */
namespace FormsHelper.Utils
{
  public static class ActionNotificationManagerFactory
  {
    public static IActionNotificationManager CreateActionNotificationManager()
    {
      return new ActionNotificationManager();
    }
  }
}
