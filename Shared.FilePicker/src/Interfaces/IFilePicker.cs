/*
 * Contract for asynchronous file picking, restricted by FilePickerFilesType, returning either one
 * FileData or a sequence of them.
 */
using Shared.FilePicker.Enums;
using Shared.FilePicker.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.FilePicker.Interfaces {
    public interface IFilePicker {
        Task<FileData> PickSingleFileAsync(FilePickerFilesType fileType);
        Task<IEnumerable<FileData>> PickMultipleFilesAsync(FilePickerFilesType fileType);
    }
}
