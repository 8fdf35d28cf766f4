/*
 * Holds an exception's message, stack trace and type as plain strings, with InnerException linking
 * to a nested model.
 */
using System;

namespace ExceptionsReporting.Models
{
    public class ExceptionModel
    {
        public string Message { get; set; }

        public string StackTrace { get; set; }

        public string Type { get; set; }

        public ExceptionModel InnerException { get; set; }
    }
}
