/*
 * Declares hardware key press and long-press events that each carry a string, a settable keycode
 * property, and Subscribe/Unsubscribe methods.
 */
using System;
namespace Shared.PlatformComponents.HardwareKeyboardManager.Interfaces
{
    public interface IHardwareKeysListener
    {
        event EventHandler<string> OnKeyPressed;
        event EventHandler<string> OnKeyLongPressed;

        string TapTempoActionKeycode { get; set; }

        void Subscribe();

        void Unsubscribe();
    }
}
