/*
 * Contract for letting the user choose a directory, returned asynchronously as DirectoryData.
 */
using System.Threading.Tasks;
using Shared.FilePicker.Models;

namespace Shared.FilePicker.Interfaces {
    public interface IDirectoryPicker {
        Task<DirectoryData> PickDirectory();
    }
}
