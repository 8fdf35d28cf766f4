/*
 * Carries the parts of a URI as separate strings, matching the URI fields of DirectoryData but
 * without RealPath.
 */
using System.Collections.Generic;

namespace Shared.FilePicker.Models { 
    /// <summary>
    /// ToUriParametersDictionary builds a new dictionary on each call. Its keys come from nameof,
    /// so they follow property renames. Null properties are included as null values.
    /// </summary>
    public class DirectoryBrowserUri {
        //properties corresponding to standard URI scheme
        public string Authority { get; set; }
        public string EncodedAuthority { get; set; }
        public string EncodedFragment { get; set; }
        public string EncodedPath { get; set; }
        public string Path { get; set; }
        public string Scheme { get; set; }

        //additional/convenience properties/methods 

        public IDictionary<string, string> ToUriParametersDictionary() => new Dictionary<string, string> {
            { nameof(Authority), Authority },
            { nameof(EncodedAuthority), EncodedAuthority },
            { nameof(EncodedFragment), EncodedFragment },
            { nameof(EncodedPath), EncodedPath },
            { nameof(Path), Path },
            { nameof(Scheme), Scheme },
        };
    }
}
