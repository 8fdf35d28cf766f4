/*
 * Property bag holding a recording-store URI's scheme, authority, path and fragment in plain and
 * encoded forms, plus a real path.
 */
namespace Shared.CameraControl.Models
{
    public class RecordingStoreUri
    {
        public string Authority { get; set; }

        public string EncodedAuthority { get; set; }

        public string EncodedFragment { get; set; }

        public string EncodedPath { get; set; }

        public string Path { get; set; }

        public string RealPath { get; set; }

        public string Scheme { get; set; }
    }
}
