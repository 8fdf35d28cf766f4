/*
 * Turns raw key-down and key-up events from the activity into tap and long-press events. Subscribe
 * attaches to the Forms activity, which must implement the key-events propagator interface, and it
 * must run before Unsubscribe. A key-down starts a 750 ms timer: if the key is still held when the
 * timer fires, OnKeyLongPressed is raised; if it is released first, OnKeyPressed is raised on
 * release. The key named by TapTempoActionKeycode skips this and raises OnKeyPressed at once on
 * key-down.
 */
using System;
using Android.Views;
using DroidContextHolder;
using Java.Lang;
using Shared.PlatformComponents.HardwareKeyboardManager.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.HardwareKeyboardManager.HardwareKeysListener))]

namespace Shared.PlatformComponents.Droid.HardwareKeyboardManager
{
    public class HardwareKeysListener : IHardwareKeysListener
    {
        /// <summary>
        /// Milliseconds a key must stay down before the long-press timer fires. The rate limit in
        /// LongPressedTimerCallback uses the same 750 as a literal.
        /// </summary>
        private const int LongPressTriggerTime = 750;

        /// <summary>
        /// Compared with Keycode.ToString(), so it must hold the enum member's name, such as
        /// "Space".
        /// </summary>
        public string TapTempoActionKeycode { get; set; }

        /// <summary>
        /// The key currently held, or null. Only one key is tracked, and further key-downs are
        /// ignored until it is released.
        /// </summary>
        private Keycode? _pressedKeycode = null;

        /// <summary>
        /// Counter stamped on each tracked press, so a timer only acts if no newer press has
        /// started since it was scheduled.
        /// </summary>
        private int _pressId = 0;

        /// <summary>
        /// Set when the timer fires for the current press, even if the long-press event was rate
        /// limited, so that releasing the key raises no tap as well.
        /// </summary>
        private volatile bool _hasLongPressedEventFired = false;
        /// <summary>
        /// To rate limit long press events (avoid overlapping)
        /// </summary>
        private long _lastLongPressEventFire = 0;

        public event EventHandler<string> OnKeyPressed;
        public event EventHandler<string> OnKeyLongPressed;
        private Shared.PlatformComponents.Droid.HardwareKeyboardManager.ActivityEventsPropagator.IOnActivityKeyEventsPropagator _eventsPropagator;

        public void Subscribe()
        {
            // This is an as-cast, so an activity without the interface gives null and the
            // subscription on the next line throws.
            _eventsPropagator = ContextHolder.FormsContext as Shared.PlatformComponents.Droid.HardwareKeyboardManager.ActivityEventsPropagator.IOnActivityKeyEventsPropagator;
            _eventsPropagator.OnKeyPressed += EventsPropagator_OnKeyPressed;
            _eventsPropagator.OnKeyUnpressed += EventsPropagator_OnKeyUnpressed;
            _hasLongPressedEventFired = false;
            _lastLongPressEventFire = 0;
        }

        private void EventsPropagator_OnKeyPressed(object sender, Keycode keycode) {
            // The tap-tempo key is reported on key-down and never tracked. While no other key is
            // held, its release raises nothing.
            if (keycode.ToString() == TapTempoActionKeycode)
            {
                OnKeyPressed?.Invoke(this, keycode.ToString());
            }
            else if (!_pressedKeycode.HasValue
                && keycode != Keycode.Back
                && keycode != Keycode.Menu
                && keycode != Keycode.AppSwitch
                && keycode != Keycode.Escape
                && keycode != Keycode.Unknown)
            {
                _pressedKeycode = keycode;
                _hasLongPressedEventFired = false;
                int pressId = ++_pressId;
                // Capturing pressId ties the timer to this press. Example: key A is pressed (id 1)
                // and released at 300 ms, then key B is pressed at 500 ms (id 2); when A's timer
                // fires at 750 ms, 1 != 2, so it does nothing and returns false.
                Device.StartTimer(TimeSpan.FromMilliseconds(LongPressTriggerTime), () => pressId == _pressId && LongPressedTimerCallback());
            }
        }

        private bool LongPressedTimerCallback() {
            if (_pressedKeycode.HasValue) {
                // Long presses are rate limited: one raised at t=1000 blocks any other until
                // t=1751, though the flag below is still set for the blocked press.
                if (JavaSystem.CurrentTimeMillis() - _lastLongPressEventFire > 750) {
                    OnKeyLongPressed?.Invoke(this, _pressedKeycode.ToString());
                    _lastLongPressEventFire = JavaSystem.CurrentTimeMillis();
                }
                _hasLongPressedEventFired = true;
            }

            // Returning false stops Device.StartTimer from repeating the callback.
            return false;
        }

        /// <summary>
        /// Only a release while a key is tracked counts. The event reports the released keycode,
        /// which may differ from the tracked one, and the excluded system keys raise nothing.
        /// </summary>
        private void EventsPropagator_OnKeyUnpressed(object sender, Keycode keycode)
        {
            if (_pressedKeycode.HasValue)
            {
                _pressedKeycode = null;
                switch (keycode)
                {
                    case Keycode.Back:
                    case Keycode.Menu:
                    case Keycode.AppSwitch:
                    case Keycode.Escape:
                    case Keycode.Unknown:
                        break;
                    default:
                        if (!_hasLongPressedEventFired)
                        {
                            OnKeyPressed?.Invoke(this, keycode.ToString());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The propagator field is left set. Calling this before Subscribe throws, because the
        /// field is still null.
        /// </summary>
        public void Unsubscribe()
        {
            _eventsPropagator.OnKeyPressed -= EventsPropagator_OnKeyPressed;
            _eventsPropagator.OnKeyUnpressed -= EventsPropagator_OnKeyUnpressed;
        }
    }
}
