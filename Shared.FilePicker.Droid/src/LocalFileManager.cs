/*
 * Each relative path is resolved against one of two roots: the Personal folder for lasting files,
 * or the temp path for scratch files. Missing parent folders are created before a file is written.
 * Temp files written through the temp methods are remembered by full path in a set, so that
 * DeleteTempFilesAsync removes just those. Most methods do their work synchronously and return
 * completed tasks. Only copying, byte writes and delegate writes await stream I/O. Streams handed
 * out by the create and open methods belong to the caller, who must dispose them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DroidContextHolder;
using Shared.FilePicker.Droid;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;

[assembly: Xamarin.Forms.Dependency(typeof(LocalFileManager))]

namespace Shared.FilePicker.Droid
{
    /// <summary>
    /// Works in the app's own storage: the Personal folder (the app's files dir, where the rest
    /// of the app reads what is written here), and the temp path (its cache dir) for temp files.
    /// </summary>
    public class LocalFileManager : ILocalFileManager
    {
        /// <summary>
        /// Locked wherever it is read or changed, since writers and the cleanup may run on
        /// different threads.
        /// </summary>
        private readonly HashSet<string> _tempFiles = new HashSet<string>();

        // Writers of one file (errors logged at once) take turns, so none leaves another's tail in it.
        private static readonly object _writeLock = new object();

        private static string RootPath => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        private static string TempPath => Path.GetTempPath();

        public BasicFileInfo GetFileInfo(string targetFilePath)
        {
            // Path.Combine keeps targetFilePath unchanged when it is rooted: "/a/b" stays "/a/b",
            // not under RootPath.
            var fileInfo = new FileInfo(Path.Combine(RootPath, targetFilePath));
            // FileInfo does not throw for a missing file, but Length would, hence the 0 when
            // Exists is false.
            return new BasicFileInfo
            {
                Exists = fileInfo.Exists,
                Length = fileInfo.Exists ? fileInfo.Length : 0,
                FullPath = fileInfo.FullName,
                Extension = fileInfo.Extension
            };
        }

        /// <summary>
        /// A picked file is read through its URI, so files the app may not open by path are
        /// copied too.
        /// </summary>
        public async Task CopyFileAsync(FileData sourceFileData, string targetFilePath)
        {
            var targetPath = Path.Combine(RootPath, targetFilePath);
            // File.Create fails when its folder is missing, so the target's parent folders are
            // made first.
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            // A URI from FilePicker is opened through the content resolver. Any other source opens
            // FullPath directly. Both streams are disposed whether the copy completes or throws.
            using (var source = sourceFileData.NativeSystemFileDataObject is Android.Net.Uri uri
                ? ContextHolder.FormsContext.ContentResolver.OpenInputStream(uri)
                : File.OpenRead(sourceFileData.FullPath))
            using (var target = File.Create(targetPath))
            {
                // File.Create has already truncated an existing target, so it is overwritten, not
                // appended to.
                await source.CopyToAsync(target).ConfigureAwait(false);
            }
        }

        public Task CreateDirectoryIfNotExistsAsync(string directoryName)
        {
            // CreateDirectory does nothing when the folder exists, and makes any missing
            // ancestors.
            Directory.CreateDirectory(Path.Combine(RootPath, directoryName));
            return Task.CompletedTask;
        }

        public Task<Stream> CreateFileForWritingAsync(string subdirectory, string fileName)
        {
            // CreateFile makes parent folders and truncates an existing file.
            return Task.FromResult<Stream>(CreateFile(Path.Combine(RootPath, subdirectory, fileName)));
        }

        public Task<Stream> OpenFileForReadingAsync(string subdirectory, string fileName)
        {
            // This method is not async, so a missing file throws at the call itself, before any
            // task is returned.
            return Task.FromResult<Stream>(File.OpenRead(Path.Combine(RootPath, subdirectory, fileName)));
        }

        public Task RenameDirectoryAsync(string directoryName, string newDirectoryName)
        {
            // Directory.Move throws when the source is missing or the target already exists.
            Directory.Move(Path.Combine(RootPath, directoryName), Path.Combine(RootPath, newDirectoryName));
            return Task.CompletedTask;
        }

        public Task DeleteDirectoryAsync(string directoryName)
        {
            var path = Path.Combine(RootPath, directoryName);
            if (Directory.Exists(path))
            {
                // The recursive delete removes all contents; the Exists check turns a missing
                // folder into a no-op.
                Directory.Delete(path, true);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Full paths of the files in the directory; none if it does not exist.
        /// </summary>
        public Task<IEnumerable<string>> GetFilesFromDirectoryAsync(string directoryName)
        {
            var path = Path.Combine(RootPath, directoryName);
            // GetFiles lists only top-level files, not those inside subfolders.
            var files = Directory.Exists(path) ? Directory.GetFiles(path) : new string[0];
            return Task.FromResult<IEnumerable<string>>(files);
        }

        public Task WriteBinaryFileAsync(string subdirectory, string fileName, byte[] data)
        {
            return WriteBytesAsync(Path.Combine(RootPath, subdirectory, fileName), data);
        }

        public Task<byte[]> LoadBinaryFileAsync(string subdirectory, string fileName)
        {
            // The whole file is read into memory; a missing file throws at the call.
            return Task.FromResult(File.ReadAllBytes(Path.Combine(RootPath, subdirectory, fileName)));
        }

        public Task WriteTextFileAsync(string subdirectory, string fileName, string text)
        {
            var path = Path.Combine(RootPath, subdirectory, fileName);
            // WriteAllText replaces any existing content and writes UTF-8 without a byte order
            // mark.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (_writeLock)
            {
                File.WriteAllText(path, text);
            }
            return Task.CompletedTask;
        }

        public Task<string> LoadTextFileAsync(string subdirectory, string fileName)
        {
            return Task.FromResult(File.ReadAllText(Path.Combine(RootPath, subdirectory, fileName)));
        }

        public Task RenameFileAsync(string pathToFile, string newName)
        {
            var path = Path.Combine(RootPath, pathToFile);
            // newName is a bare name, so the file stays in its folder: "logs/a.txt" renamed to
            // "b.txt" becomes RootPath/logs/b.txt. Move throws when that name already exists.
            File.Move(path, Path.Combine(Path.GetDirectoryName(path), newName));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A file that is not there is already deleted.
        /// </summary>
        public Task DeleteFileAsync(string pathToFile)
        {
            var path = Path.Combine(RootPath, pathToFile);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return Task.CompletedTask;
        }

        public Task<Stream> CreateTempFileForWritingAsync(string fileName)
        {
            // The path is tracked before the file is created, so DeleteTempFilesAsync also meets
            // paths whose files were never made, and skips them.
            return Task.FromResult<Stream>(CreateFile(TrackTempFile(Path.Combine(TempPath, fileName))));
        }

        public Task CreateInternalTempDirectoryIfNotExistsAsync(string subdirectory)
        {
            // Only files are tracked, so folders made here stay after DeleteTempFilesAsync.
            Directory.CreateDirectory(Path.Combine(TempPath, subdirectory));
            return Task.CompletedTask;
        }

        public Task WriteInternalTempTextFileAsync(string subdirectory, string fileName, string text)
        {
            var path = TrackTempFile(Path.Combine(TempPath, subdirectory, fileName));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return Task.CompletedTask;
        }

        public Task WriteInternalTempBinaryFileAsync(string subdirectory, string fileName, byte[] data)
        {
            return WriteBytesAsync(TrackTempFile(Path.Combine(TempPath, subdirectory, fileName)), data);
        }

        public async Task WriteInternalTempBinaryFileAsync(string subdirectory, string fileName, Func<Stream, Task> streamWritingDelegate)
        {
            // The stream is disposed once the delegate's task completes, so the delegate must
            // finish writing by then and must not keep the stream.
            using (var stream = CreateFile(TrackTempFile(Path.Combine(TempPath, subdirectory, fileName))))
            {
                await streamWritingDelegate(stream).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes the temp files this manager wrote; the temp folder holds others' files too.
        /// </summary>
        public Task DeleteTempFilesAsync()
        {
            string[] tempFiles;
            // Taking a snapshot and clearing the set under the lock keeps files tracked during the
            // deletion for a later call. File.Delete then runs outside the lock.
            lock (_tempFiles)
            {
                tempFiles = _tempFiles.ToArray();
                _tempFiles.Clear();
            }
            // Paths whose files are already gone are skipped.
            foreach (var tempFile in tempFiles.Where(File.Exists))
            {
                File.Delete(tempFile);
            }
            return Task.CompletedTask;
        }

        private static FileStream CreateFile(string path)
        {
            // Both roots are absolute, so GetDirectoryName yields a real folder here.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        private static async Task WriteBytesAsync(string path, byte[] data)
        {
            using (var stream = CreateFile(path))
            {
                // The whole array is written; an empty array leaves an empty file.
                await stream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }
        }

        private string TrackTempFile(string path)
        {
            lock (_tempFiles)
            {
                // The set ignores a path written twice, so each file is deleted once.
                _tempFiles.Add(path);
            }
            return path;
        }
    }
}
