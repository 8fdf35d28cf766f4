/*
 * Plain holder for a file's existence flag, size, full path and extension.
 */
namespace Shared.FilePicker.Models {
    public class BasicFileInfo {
        public bool Exists { get; set; }

        public long Length { get; set; }

        public string FullPath { get; set; }

        public string Extension { get; set; }
    }
}
