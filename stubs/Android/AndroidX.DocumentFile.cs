// Stand-in for the Android host: the AndroidX.DocumentFile types the Android parts call, over
// files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace AndroidX.DocumentFile.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "aac", "audio/aac" },
            { "ctm", "application/ctm" },
            { "ctp", "application/ctp" },
            { "mp3", "audio/mpeg" },
            { "mp4", "video/mp4" },
            { "png", "image/png" },
            { "wav", "audio/wav" }
        };

        private readonly string _path;

        private DocumentFile(string path)
        {
            _path = path;
        }

        public Android.Net.Uri Uri => Android.Net.Uri.FromFile(new Java.IO.File(_path));

        public bool IsFile => File.Exists(_path);

        public bool IsDirectory => Directory.Exists(_path);

        public string Name => Path.GetFileName(_path);

        /// <summary>
        /// The MIME type its extension names (application/octet-stream if unknown); null for a
        /// folder, as Android gives.
        /// </summary>
        public string Type
        {
            get
            {
                if (!IsFile)
                {
                    return null;
                }
                return MimeTypes.TryGetValue(Path.GetExtension(_path).TrimStart('.'), out var mimeType) ? mimeType : "application/octet-stream";
            }
        }

        public static DocumentFile FromFile(Java.IO.File file)
        {
            return new DocumentFile(file.AbsolutePath);
        }

        /// <summary>
        /// A tree URI names a folder; here its path is the folder's path.
        /// </summary>
        public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri)
        {
            return new DocumentFile(treeUri.Path);
        }

        /// <summary>
        /// A single document's URI; here its path is the file's path.
        /// </summary>
        public static DocumentFile FromSingleUri(Context context, Android.Net.Uri singleUri)
        {
            return new DocumentFile(singleUri.Path);
        }

        /// <summary>
        /// Milliseconds since 1970, UTC; 0 if it does not exist.
        /// </summary>
        public long LastModified()
        {
            if (!IsFile && !IsDirectory)
            {
                return 0;
            }
            return new DateTimeOffset(File.GetLastWriteTimeUtc(_path)).ToUnixTimeMilliseconds();
        }

        public DocumentFile[] ListFiles()
        {
            if (!IsDirectory)
            {
                return new DocumentFile[0];
            }
            return Directory.EnumerateFileSystemEntries(_path).OrderBy(p => p, StringComparer.Ordinal).Select(p => new DocumentFile(p)).ToArray();
        }

        public DocumentFile FindFile(string displayName)
        {
            return ListFiles().FirstOrDefault(f => f.Name == displayName);
        }

        /// <summary>
        /// Null if this is not a folder.
        /// </summary>
        public DocumentFile CreateDirectory(string displayName)
        {
            if (!IsDirectory)
            {
                return null;
            }
            var path = Path.Combine(_path, displayName);
            Directory.CreateDirectory(path);
            return new DocumentFile(path);
        }

        /// <summary>
        /// Creates an empty file in this folder, adding the extension its MIME type names unless
        /// the name already ends with it; null if this is not a folder.
        /// </summary>
        public DocumentFile CreateFile(string mimeType, string displayName)
        {
            if (!Directory.Exists(_path))
            {
                return null;
            }
            var extension = "." + mimeType.Substring(mimeType.IndexOf('/') + 1);
            var fileName = displayName.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? displayName : displayName + extension;
            var path = Path.Combine(_path, fileName);
            File.WriteAllBytes(path, new byte[0]);
            return new DocumentFile(path);
        }

        public bool Delete()
        {
            if (IsFile)
            {
                File.Delete(_path);
                return true;
            }
            if (IsDirectory)
            {
                Directory.Delete(_path, true);
                return true;
            }
            return false;
        }
    }
}
