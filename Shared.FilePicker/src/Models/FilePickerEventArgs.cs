/*
 * Event payload that derives from EventArgs and holds the picked files in a mutable List.
 */
using System;
using System.Collections.Generic;

namespace Shared.FilePicker.Models {
    public class FilePickerEventArgs : EventArgs {
        public List<FileData> FilesPicked { get; set; }

        public FilePickerEventArgs(List<FileData> filesPicked) : base() {
            FilesPicked = filesPicked;
        }
    }
}
