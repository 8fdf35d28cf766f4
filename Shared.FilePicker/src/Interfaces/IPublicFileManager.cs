/*
 * Contract for files outside private app storage. Targets are either a well-known
 * PublicDirectoryName or a DirectoryData obtained from a directory picker. Reads take a FileData.
 * EnsurePermissionIsGranted reports through its bool whether access is available. Separate methods
 * handle an external temp area.
 */
using Shared.FilePicker.Enums;
using Shared.FilePicker.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Shared.FilePicker.Interfaces {
    public interface IPublicFileManager {
        Task<bool> EnsurePermissionIsGranted();

        Task WriteTextFileAsync(PublicDirectoryName directory, string subdirectory, string fileName, string text);

        Task WriteBinaryFileAsync(PublicDirectoryName directory, string subdirectory, string fileName, byte[] data);
        /// <summary>
        /// Only the DirectoryData overloads take an explicit mimeType. The PublicDirectoryName
        /// overloads have no such parameter.
        /// </summary>
        Task WriteBinaryFileAsync(DirectoryData directoryData, string subdirectory, string fileName, string mimeType, byte[] data);
        /// <summary>
        /// The delegate receives the output Stream, so large content can be written without first
        /// building a byte array.
        /// </summary>
        Task WriteBinaryFileAsync(DirectoryData directoryData, string subdirectory, string fileName, string mimeType, Func<Stream, Task> streamWritingDelegate);

        Task<string> ReadTextFileAsync(FileData fileData);

        Task<byte[]> ReadBinaryFileAsync(FileData fileData);

        Task CreateDirectoryIfNotExistsAsync(PublicDirectoryName directory, string subdirectory);

        Task CreateExternalTempDirectoryIfNotExistsAsync(string subdirectory);

        Task WriteExternalTempTextFileAsync(string subdirectory, string fileName, string text);

        Task WriteExternalTempBinaryFileAsync(string subdirectory, string fileName, byte[] data);
    }
}
