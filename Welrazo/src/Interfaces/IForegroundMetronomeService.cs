/*
 * Declares a toggled foreground service with settable notification texts, reporting stops made
 * from that notification.
 */
using System;

namespace Welrazo.Interfaces
{
    public interface IForegroundMetronomeService
	{
        string NotificationTitle { get; set; }

        string NotificationContent { get; set; }

        string NotificationActionContent { get; set; }

        event EventHandler OnStoppedFromSystemNotification;
        
        void StartStopService();
    }
}
