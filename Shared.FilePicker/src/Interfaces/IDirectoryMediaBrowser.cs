/*
 * Contract for listing and deleting files in a directory, with results shared through an
 * observable collection. GetFiles returns nothing, so the collection given to InitializeCollection
 * is the only shown way a listing could reach callers.
 */
using System.Collections.ObjectModel;
using Shared.FilePicker.Models;

namespace Shared.FilePicker.Interfaces {
    public interface IDirectoryMediaBrowser {
        void InitializeCollection(ObservableCollection<DirectoryBrowserFile> initializedCollection);
        void GetFiles(DirectoryBrowserUri treeDirectory);
        bool DeleteFile(DirectoryBrowserUri treeDirectory, DirectoryBrowserFile file);
    }
}
