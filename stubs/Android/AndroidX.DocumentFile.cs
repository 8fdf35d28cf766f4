// Stand-in for the Android host: the AndroidX.DocumentFile types the Android parts call, over
// files in the data folder.
using System.IO;
using Android.Content;

namespace AndroidX.DocumentFile.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        private readonly string _path;

        private DocumentFile(string path)
        {
            _path = path;
        }

        public Android.Net.Uri Uri => Android.Net.Uri.FromFile(new Java.IO.File(_path));

        public bool IsFile => File.Exists(_path);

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
        /// Creates an empty file in this folder, with the extension its MIME type names; null if
        /// this is not a folder.
        /// </summary>
        public DocumentFile CreateFile(string mimeType, string displayName)
        {
            if (!Directory.Exists(_path))
            {
                return null;
            }
            var extension = mimeType.Substring(mimeType.IndexOf('/') + 1);
            var path = Path.Combine(_path, displayName + "." + extension);
            File.WriteAllBytes(path, new byte[0]);
            return new DocumentFile(path);
        }
    }
}
