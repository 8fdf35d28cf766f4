using System;
using Android.Content.Res;

namespace DroidContextHolder.OnConfigurationChangedPropagation
{
    /// <summary>
    /// Implemented by the activity to pass its OnConfigurationChanged calls to listeners.
    /// </summary>
    public interface IOnConfigurationChangedResultEventPropagator
    {
        event EventHandler<ConfigurationChangedEventArgs> OnConfigurationChangedOccurred;
    }

    public class ConfigurationChangedEventArgs : EventArgs
    {
        public Orientation Orientation { get; set; }
    }
}
