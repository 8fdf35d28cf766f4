/*
 * Wraps a picked DirectoryData for delivery in an event. Its property remains settable.
 */
namespace Shared.FilePicker.Models {
    public class DirectoryPickerEventArgs {
        public DirectoryData PickedDirectory { get; set; }

        public DirectoryPickerEventArgs(DirectoryData data) {
            PickedDirectory = data;
        }
    }
}
