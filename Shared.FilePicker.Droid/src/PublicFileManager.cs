/*
 * Reads and writes files for the shared file picker on Android in three kinds of place: the public
 * Documents or DCIM folder, a folder the user picked (opened as a document tree through its URI),
 * and the app's external cache directory. Path-based writes first create any missing folders, then
 * write synchronously and return a completed task. Picked-folder writes go through DocumentFile
 * and the content resolver, and reads go through OpenForReading, which chooses between a URI
 * stream and a file stream. Nothing in this class calls EnsurePermissionIsGranted itself, so
 * callers request the permission on their own.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.DocumentFile.Provider;
using DroidContextHolder;
using DroidContextHolder.OnRequestPermissionsResultPropagation;
using Shared.FilePicker.Droid;
using Shared.FilePicker.Droid.Helpers;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PublicFileManager))]

namespace Shared.FilePicker.Droid
{
    /// <summary>
    /// Works in the shared public folders (Documents, DCIM), in picked folders through their
    /// document tree, and in the app's cache dir on external storage.
    /// </summary>
    public class PublicFileManager : IPublicFileManager
    {
        /// <summary>
        /// The permission handler compares against this code, so answers the activity forwards for
        /// other requests are told apart from this one.
        /// </summary>
        private const int StoragePermissionRequestCode = 4103;

        /// <summary>
        /// Asks for the storage permission when it is not granted yet, and waits for the answer
        /// the activity passes on.
        /// </summary>
        public Task<bool> EnsurePermissionIsGranted()
        {
            var activity = ContextHolder.FormsContext;
            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                return Task.FromResult(true);
            }
            // The current Forms activity must implement the propagator interface; otherwise this
            // cast throws InvalidCastException.
            var propagator = (IOnRequestPermissionsResultEventPropagator)activity;
            // RunContinuationsAsynchronously keeps the awaiting caller from running inline inside
            // the event handler when TrySetResult is called.
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            void OnRequestPermissionsResultOccurred(object sender, RequestPermissionsResultEventArgs e)
            {
                // Answers to other requests leave the handler subscribed, so it keeps waiting for
                // its own code.
                if (e.RequestCode != StoragePermissionRequestCode)
                {
                    return;
                }
                // Unsubscribing on the first matching answer makes the handler run once, so the
                // completion source is settled only one time.
                propagator.OnRequestPermissionsResultOccurred -= OnRequestPermissionsResultOccurred;
                // An empty GrantResults array, which Android returns when the request is
                // interrupted, counts as denied.
                completion.TrySetResult(e.GrantResults.Length > 0 && e.GrantResults[0] == Permission.Granted);
            }

            // The handler is attached before the request is made, so the answer cannot arrive
            // while nothing is listening.
            propagator.OnRequestPermissionsResultOccurred += OnRequestPermissionsResultOccurred;
            ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.WriteExternalStorage }, StoragePermissionRequestCode);
            return completion.Task;
        }

        public Task WriteTextFileAsync(PublicDirectoryName directory, string subdirectory, string fileName, string text)
        {
            // For Documents, "Exports" and "a.txt" this gives .../Documents/Exports/a.txt, and
            // GetDirectoryName yields .../Documents/Exports as the folder to create; an empty
            // subdirectory puts the file directly in the public folder.
            var path = Path.Combine(GetPublicDirectoryPath(directory), subdirectory, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // WriteAllText replaces the content of an existing file of the same name.
            File.WriteAllText(path, text);
            return Task.CompletedTask;
        }

        public Task WriteBinaryFileAsync(PublicDirectoryName directory, string subdirectory, string fileName, byte[] data)
        {
            var path = Path.Combine(GetPublicDirectoryPath(directory), subdirectory, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return Task.CompletedTask;
        }

        public Task WriteBinaryFileAsync(DirectoryData directoryData, string subdirectory, string fileName, string mimeType, byte[] data)
        {
            // The array is wrapped in a delegate that writes all of it, so both overloads share
            // one picked-folder write path.
            return WriteBinaryFileAsync(directoryData, subdirectory, fileName, mimeType, stream => stream.WriteAsync(data, 0, data.Length));
        }

        /// <summary>
        /// Writes into the subdirectory of the picked folder, creating it and the file as needed;
        /// a file of the same name is overwritten.
        /// </summary>
        public async Task WriteBinaryFileAsync(DirectoryData directoryData, string subdirectory, string fileName, string mimeType, Func<Stream, Task> streamWritingDelegate)
        {
            var context = ContextHolder.FormsContext;
            // The DirectoryData is turned into an Android tree URI so DocumentFile can walk the
            // picked folder.
            var directory = DocumentFile.FromTreeUri(context, UriConverter.ToAndroidUri(directoryData));
            if (!string.IsNullOrEmpty(subdirectory))
            {
                directory = directory.FindFile(subdirectory) ?? directory.CreateDirectory(subdirectory);
            }
            // FindFile matches by display name, so an existing file is reused, and CreateFile is
            // used only when no file of that name exists.
            var file = directory.FindFile(fileName) ?? directory.CreateFile(mimeType, fileName);
            // The output stream is disposed only after the delegate's task has completed.
            using (var stream = context.ContentResolver.OpenOutputStream(file.Uri))
            {
                await streamWritingDelegate(stream).ConfigureAwait(false);
            }
        }

        public async Task<string> ReadTextFileAsync(FileData fileData)
        {
            // Disposing the reader also closes the stream from OpenForReading.
            using (var reader = new StreamReader(OpenForReading(fileData)))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        public async Task<byte[]> ReadBinaryFileAsync(FileData fileData)
        {
            using (var stream = OpenForReading(fileData))
            using (var memoryStream = new MemoryStream())
            {
                // The whole stream is buffered in memory before ToArray copies it out, so large
                // files use about twice their size.
                await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
                return memoryStream.ToArray();
            }
        }

        public Task CreateDirectoryIfNotExistsAsync(PublicDirectoryName directory, string subdirectory)
        {
            // Directory.CreateDirectory does nothing when the folder already exists, which gives
            // the "if not exists" behaviour.
            Directory.CreateDirectory(Path.Combine(GetPublicDirectoryPath(directory), subdirectory));
            return Task.CompletedTask;
        }

        public Task CreateExternalTempDirectoryIfNotExistsAsync(string subdirectory)
        {
            Directory.CreateDirectory(Path.Combine(ExternalTempPath, subdirectory));
            return Task.CompletedTask;
        }

        public Task WriteExternalTempTextFileAsync(string subdirectory, string fileName, string text)
        {
            var path = Path.Combine(ExternalTempPath, subdirectory, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return Task.CompletedTask;
        }

        public Task WriteExternalTempBinaryFileAsync(string subdirectory, string fileName, byte[] data)
        {
            var path = Path.Combine(ExternalTempPath, subdirectory, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This is read on every use, so each call asks the current context for its external cache
        /// directory again.
        /// </summary>
        private static string ExternalTempPath => ContextHolder.FormsContext.ExternalCacheDir.AbsolutePath;

        private static string GetPublicDirectoryPath(PublicDirectoryName directory)
        {
            // Any value other than DCIM maps to the Documents folder.
            var type = directory == PublicDirectoryName.DCIM ? Android.OS.Environment.DirectoryDcim : Android.OS.Environment.DirectoryDocuments;
            return Android.OS.Environment.GetExternalStoragePublicDirectory(type).AbsolutePath;
        }

        /// <summary>
        /// A picked file is read through its URI; other files by their path.
        /// </summary>
        private static Stream OpenForReading(FileData fileData)
        {
            // Files with a URI native object were picked through the document provider and have no
            // usable path, so they are opened through the content resolver instead.
            return fileData.NativeSystemFileDataObject is Android.Net.Uri uri
                ? ContextHolder.FormsContext.ContentResolver.OpenInputStream(uri)
                : File.OpenRead(fileData.FullPath);
        }
    }
}
