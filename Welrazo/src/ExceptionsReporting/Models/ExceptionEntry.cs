/*
 * Describes one recorded exception along with the time, application version, tag, application
 * state and most recent command action name captured with it.
 */
using System;

namespace ExceptionsReporting.Models
{
    public class ExceptionEntry
    {
        public DateTime DateTime { get; set; }

        public string ApplicationVersion { get; set; }
        
        public string Tag { get; set; }
        
        public string ApplicationState { get; set; }
        
        public string RecentlyCalledCommandActionName { get; set; }

        public ExceptionModel Exception { get; set; }
    }
}
