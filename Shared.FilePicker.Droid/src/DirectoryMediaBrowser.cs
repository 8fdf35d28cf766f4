using System;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Provider;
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
        /// Fills the collection before it returns; with no folder picked, the default ones the
        /// camera control records into (DCIM and Music, in a folder named after the app): from
        /// Android 10 (API 29) on, the MediaStore entries it inserted there, with their ids.
        /// </summary>
        public void GetFiles(DirectoryBrowserUri treeDirectory)
        {
            _collection.Clear();
            if (treeDirectory == null && (int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                AddMediaStoreFiles(MediaStore.Video.Media.ExternalContentUri, Android.OS.Environment.DirectoryDcim);
                AddMediaStoreFiles(MediaStore.Audio.Media.ExternalContentUri, Android.OS.Environment.DirectoryMusic);
                return;
            }
            var directories = treeDirectory != null
                ? new[] { DocumentFile.FromTreeUri(ContextHolder.FormsContext, UriConverter.ToAndroidUri(treeDirectory)) }
                : new[] { Android.OS.Environment.DirectoryDcim, Android.OS.Environment.DirectoryMusic }
                    .Select(type => DocumentFile.FromFile(new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(type).AbsolutePath, GetApplicationName())))
                    .ToArray();
            var mediaFiles = directories.Where(d => d.IsDirectory).SelectMany(d => d.ListFiles())
                .Where(f => f.IsFile && f.Type != null && (f.Type.StartsWith("audio/") || f.Type.StartsWith("video/")));
            foreach (var file in mediaFiles)
            {
                var lastModified = DateTimeOffset.FromUnixTimeMilliseconds(file.LastModified()).LocalDateTime;
                _collection.Add(new DirectoryBrowserFile(file.Name, file.Type, lastModified, UriConverter.ToDirectoryBrowserUri(file.Uri)));
            }
        }

        private void AddMediaStoreFiles(Android.Net.Uri table, string directory)
        {
            var projection = new[] { BaseColumns.Id, MediaStore.IMediaColumns.DisplayName, MediaStore.IMediaColumns.MimeType, MediaStore.IMediaColumns.DateModified };
            var relativePath = directory + "/" + GetApplicationName() + "/";
            using (var cursor = ContextHolder.FormsContext.ContentResolver.Query(table, projection, MediaStore.IMediaColumns.RelativePath + "=?", new[] { relativePath }, null))
            {
                while (cursor.MoveToNext())
                {
                    var fileId = cursor.GetLong(0);
                    var lastModified = DateTimeOffset.FromUnixTimeSeconds(cursor.GetLong(3)).LocalDateTime;
                    _collection.Add(new DirectoryBrowserFile(cursor.GetString(1), cursor.GetString(2), lastModified, fileId, UriConverter.ToDirectoryBrowserUri(ContentUris.WithAppendedId(table, fileId))));
                }
            }
        }

        /// <summary>
        /// The app's folder name, as the camera control names it.
        /// </summary>
        private static string GetApplicationName()
        {
            var appName = ContextHolder.FormsContext.ApplicationInfo.NonLocalizedLabel?.ToString();
            return string.IsNullOrEmpty(appName) ? "Recordings" : appName;
        }

        /// <summary>
        /// A MediaStore entry (one with an id) is deleted through the content resolver.
        /// </summary>
        public bool DeleteFile(DirectoryBrowserUri treeDirectory, DirectoryBrowserFile file)
        {
            if (file.FileId.HasValue)
            {
                return ContextHolder.FormsContext.ContentResolver.Delete(UriConverter.ToAndroidUri(file.Uri), null, null) > 0;
            }
            var documentFile = DocumentFile.FromSingleUri(ContextHolder.FormsContext, UriConverter.ToAndroidUri(file.Uri));
            return documentFile.Delete();
        }
    }
}
