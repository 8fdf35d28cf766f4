using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Shared.FilePicker.Droid;
using Shared.FilePicker.Droid.Helpers;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;

[assembly: Xamarin.Forms.Dependency(typeof(FilePicker))]

namespace Shared.FilePicker.Droid
{
    /// <summary>
    /// Picks files with the system's document picker (ACTION_OPEN_DOCUMENT). A cancelled pick
    /// gives null (or no files); a picked file keeps its URI in NativeSystemFileDataObject.
    /// </summary>
    public class FilePicker : IFilePicker
    {
        private const int PickFileRequestCode = 4101;

        public async Task<FileData> PickSingleFileAsync(FilePickerFilesType fileType)
        {
            var data = await ActivityResultRequester.StartActivityForResultAsync(CreatePickIntent(fileType, false), PickFileRequestCode).ConfigureAwait(false);
            return data?.Data == null ? null : ToFileData(data.Data);
        }

        /// <summary>
        /// The picker answers with one file at a time, so the list holds the one picked file.
        /// </summary>
        public async Task<IEnumerable<FileData>> PickMultipleFilesAsync(FilePickerFilesType fileType)
        {
            var data = await ActivityResultRequester.StartActivityForResultAsync(CreatePickIntent(fileType, true), PickFileRequestCode).ConfigureAwait(false);
            var files = new List<FileData>();
            if (data?.Data != null)
            {
                files.Add(ToFileData(data.Data));
            }
            return files;
        }

        private static Intent CreatePickIntent(FilePickerFilesType fileType, bool allowMultiple)
        {
            var intent = new Intent(Intent.ActionOpenDocument);
            intent.AddCategory(Intent.CategoryOpenable);
            switch (fileType)
            {
                case FilePickerFilesType.Audio:
                    intent.SetType("audio/*");
                    break;
                case FilePickerFilesType.Video:
                    intent.SetType("video/*");
                    break;
                default:
                    // Playlists and metronomes (.ctp, .ctm) have no MIME type the system knows.
                    intent.SetType("*/*");
                    break;
            }
            if (allowMultiple)
            {
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
            }
            return intent;
        }

        private static FileData ToFileData(Android.Net.Uri uri)
        {
            return new FileData
            {
                FullPath = uri.Path,
                FileName = Path.GetFileName(uri.Path),
                NativeSystemFileDataObject = uri
            };
        }
    }
}
