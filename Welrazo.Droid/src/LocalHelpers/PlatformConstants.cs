/*
 * Defines string constants used as Android intent action names, so the code that sends an action
 * and the code that receives it match it by the same value.
 */
namespace Welrazo.Droid.LocalHelpers
{
    public static class PlatformConstants
    {
        public const string MetronomeServiceIntentActionName = "pl.norvotix.welrazo.foregroundservice";

        public const string MetronomeServiceBroadcastIntentActionName = "pl.norvotix.welrazo.stopforegroundservice";

        public const string MetronomePracticeReminderActionName = "pl.norvotix.welrazo.practicereminder";
    }
}
