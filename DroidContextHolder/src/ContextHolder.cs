using Android.App;

namespace DroidContextHolder
{
    /// <summary>
    /// Holds the activity that hosts the Forms application; the activity sets it in OnCreate, and
    /// the platform classes read it to show dialogs, start intents and reach system services.
    /// </summary>
    public static class ContextHolder
    {
        public static Activity FormsContext { get; set; }
    }
}
