/*
 * Contract for file work inside storage local to the app. Most operations name files by a
 * subdirectory plus a file name. Renaming and deleting a file instead take a full path. A separate
 * group covers temporary files, both internal and unscoped. Reads and writes come in two forms:
 * whole byte arrays or strings, and stream-based variants that return a Stream or take a writing
 * delegate.
 */
using Shared.FilePicker.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Shared.FilePicker.Interfaces {
    public interface ILocalFileManager {
        //Information maintenance
        BasicFileInfo GetFileInfo(string targetFilePath);
        /// <summary>
        /// The source is a FileData, such as one returned by IFilePicker, while the target is a
        /// plain path string.
        /// </summary>
        Task CopyFileAsync(FileData sourceFileData, string targetFilePath);

        //Path-less directory opperations
        Task CreateDirectoryIfNotExistsAsync(string directoryName);

        //Path-less file opperations
        Task<Stream> CreateFileForWritingAsync(string subdirectory, string fileName);
        Task<Stream> OpenFileForReadingAsync(string subdirectory, string fileName);

        //Directory operations
        Task RenameDirectoryAsync(string directoryName, string newDirectoryName);
        Task DeleteDirectoryAsync(string directoryName);

        //Files operations
        Task<IEnumerable<string>> GetFilesFromDirectoryAsync(string directoryName);

        Task WriteBinaryFileAsync(string subdirectory, string fileName, byte[] data);

        Task<byte[]> LoadBinaryFileAsync(string subdirectory, string fileName);

        Task WriteTextFileAsync(string subdirectory, string fileName, string text);

        Task<string> LoadTextFileAsync(string subdirectory, string fileName);

        /// <summary>
        /// Takes a full path rather than a subdirectory and file name, unlike the write and load
        /// methods above.
        /// </summary>
        Task RenameFileAsync(string pathToFile, string newName);

        Task DeleteFileAsync(string pathToFile);

        //Temp operations
        Task<Stream> CreateTempFileForWritingAsync(string fileName);
        Task CreateInternalTempDirectoryIfNotExistsAsync(string subdirectory);
        Task WriteInternalTempTextFileAsync(string subdirectory, string fileName, string text);
        Task WriteInternalTempBinaryFileAsync(string subdirectory, string fileName, byte[] data);
        /// <summary>
        /// Instead of a ready byte array, the caller supplies an async delegate that receives the
        /// target Stream and writes the content itself.
        /// </summary>
        Task WriteInternalTempBinaryFileAsync(string subdirectory, string fileName, Func<Stream, Task> streamWritingDelegate);
        /// <summary>
        /// Has no parameters, so it cannot target a single temp subdirectory or file.
        /// </summary>
        Task DeleteTempFilesAsync();
    }
}
