namespace Shared.FilePicker.Models {
    /// <summary>
    /// Same URI parts as DirectoryBrowserUri, plus RealPath for the file system path.
    /// </summary>
    public class DirectoryData {
        //properties corresponding to standard URI scheme
        public string Authority { get; set; }
        public string EncodedAuthority { get; set; }
        public string EncodedFragment { get; set; }
        public string EncodedPath { get; set; }
        public string Path { get; set; }
        public string Scheme { get; set; }

        //additional/convenience properties/methods
        public string RealPath { get; set; }//real path on the system
    }
}
