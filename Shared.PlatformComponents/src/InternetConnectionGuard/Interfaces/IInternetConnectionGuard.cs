/*
 * Declares a connection guard with an enable flag, an integer check interval, Enable/Disable calls
 * and a connection-lost event.
 */
using System;

namespace Shared.PlatformComponents.InternetConnectionGuard.Interfaces
{
    public interface IInternetConnectionGuard
    {
        bool IsEnabled { get; set; }

        int CheckIntervalMilliseconds { get; set; }

        event EventHandler OnConnectionLost;

        void Enable();

        void Disable();
    }
}
