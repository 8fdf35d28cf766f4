using System;
using System.Collections.ObjectModel;
using System.Linq;
using AndroidX.DocumentFile.Provider;
using DroidContextHolder;
using Shared.FilePicker.Droid;
using Shared.FilePicker.Droid.Helpers;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;

[assembly: Xamarin.Forms.Dependency(typeof(DirectoryMediaBrowser))]

namespace Shared.FilePicker.Droid
{
    /// <summary>
    /// Lists the audio and video files of a picked folder (its document tree) into the collection
    /// it was given, and deletes them.
    /// </summary>
    public class DirectoryMediaBrowser : IDirectoryMediaBrowser
    {
        private ObservableCollection<DirectoryBrowserFile> _collection;

        public void InitializeCollection(ObservableCollection<DirectoryBrowserFile> initializedCollection)
        {
            _collection = initializedCollection;
        }

        /// <summary>
        /// Fills the collection before it returns; no folder (none picked yet) lists nothing.
        /// </summary>
        public void GetFiles(DirectoryBrowserUri treeDirectory)
        {
            _collection.Clear();
            if (treeDirectory == null)
            {
                return;
            }
            var directory = DocumentFile.FromTreeUri(ContextHolder.FormsContext, UriConverter.ToAndroidUri(treeDirectory));
            var mediaFiles = directory.ListFiles()
                .Where(f => f.IsFile && f.Type != null && (f.Type.StartsWith("audio/") || f.Type.StartsWith("video/")));
            foreach (var file in mediaFiles)
            {
                var lastModified = DateTimeOffset.FromUnixTimeMilliseconds(file.LastModified()).LocalDateTime;
                _collection.Add(new DirectoryBrowserFile(file.Name, file.Type, lastModified, UriConverter.ToDirectoryBrowserUri(file.Uri)));
            }
        }

        public bool DeleteFile(DirectoryBrowserUri treeDirectory, DirectoryBrowserFile file)
        {
            var documentFile = DocumentFile.FromSingleUri(ContextHolder.FormsContext, UriConverter.ToAndroidUri(file.Uri));
            return documentFile.Delete();
        }
    }
}
