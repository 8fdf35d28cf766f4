using System.Threading.Tasks;
using Android.Content;
using Shared.FilePicker.Droid;
using Shared.FilePicker.Droid.Helpers;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;

[assembly: Xamarin.Forms.Dependency(typeof(DirectoryPicker))]

namespace Shared.FilePicker.Droid
{
    /// <summary>
    /// Picks a folder with the system's document tree picker (ACTION_OPEN_DOCUMENT_TREE); null
    /// when the user backs out.
    /// </summary>
    public class DirectoryPicker : IDirectoryPicker
    {
        private const int PickDirectoryRequestCode = 4102;

        public async Task<DirectoryData> PickDirectory()
        {
            var data = await ActivityResultRequester.StartActivityForResultAsync(new Intent(Intent.ActionOpenDocumentTree), PickDirectoryRequestCode).ConfigureAwait(false);
            return data?.Data == null ? null : UriConverter.ToDirectoryData(data.Data);
        }
    }
}
