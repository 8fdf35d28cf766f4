/*
 * Enums that name public storage folders and the file kinds a picker can filter on.
 */
namespace Shared.FilePicker.Enums {
    public enum PublicDirectoryName
    {
        Documents,
        DCIM,
    }

    public enum FilePickerFilesType {
        Audio,
        Video,
        CtpCtm
    }
}
