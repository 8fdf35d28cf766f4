/*
 * Wraps a list of ExceptionEntry records in a single object.
 */
using System.Collections.Generic;

namespace ExceptionsReporting.Models
{
    public class ExceptionsFile
    {
        public List<ExceptionEntry> Exceptions { get; set; }
    }
}
