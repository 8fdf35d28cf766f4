/*
 * Relays a broadcast carrying the stop-foreground-service action to subscribers of
 * OnBroadcastReceived, passing that action as the event argument, and ignores intents with any
 * other action.
 */
using System;
using Android.App;
using Android.Content;

namespace Welrazo.Droid.BroadcastReceivers
{
    [IntentFilter(new[] { "pl.norvotix.welrazo.stopforegroundservice" })]
    public class MetronomeServiceBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler<string> OnBroadcastReceived;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "pl.norvotix.welrazo.stopforegroundservice")
            {
                OnBroadcastReceived?.Invoke(this, "pl.norvotix.welrazo.stopforegroundservice");
            }
        }
    }
}
