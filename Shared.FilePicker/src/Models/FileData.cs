/*
 * Result of a file pick: path, name and the platform's own file object.
 */
using System;

namespace Shared.FilePicker.Models {
    public class FileData {
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public object NativeSystemFileDataObject { get; set; }

        public string Extension {
            get {
                // Returns the part after the last dot. For "a.tar.gz" this is "gz", and "README"
                // gives an empty string. A null FileName throws here.
                var splittedFileName = FileName.Split('.');
                if (splittedFileName.Length <= 1) {
                    return string.Empty;
                }
                return splittedFileName[splittedFileName.Length - 1];
            }
        }
    }
}
