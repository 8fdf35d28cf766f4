/*
 * Describes one file entry in a directory listing: its name, MIME type, modification time,
 * optional numeric id and location.
 */
using System;

namespace Shared.FilePicker.Models {
    public class DirectoryBrowserFile {
        public string Name { get; private set; }
        public string MimeType { get; private set; }
        public DateTime LastModified { get; private set; }
        /// <summary>
        /// Stays null unless the constructor that takes a fileId is used.
        /// </summary>
        public long? FileId { get; private set; }
        public DirectoryBrowserUri Uri { get; private set; }
        /// <summary>
        /// Formats with the "G" general date and long time pattern of the current culture.
        /// </summary>
        public string LastModifiedFormatted => LastModified.ToString("G");

        public DirectoryBrowserFile(string name, string mimeType, DateTime lastModified, DirectoryBrowserUri uri) {
            Name = name;
            MimeType = mimeType;
            LastModified = lastModified;
            Uri = uri;
        }

        /// <summary>
        /// Chains to the four-argument constructor first, then also sets FileId.
        /// </summary>
        public DirectoryBrowserFile(string name, string mimeType, DateTime lastModified, long fileId, DirectoryBrowserUri uri) : this(name, mimeType, lastModified, uri) {
            FileId = fileId;
        }
    }
}
