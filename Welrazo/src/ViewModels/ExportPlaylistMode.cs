namespace Welrazo.ViewModels
{
    /// <summary>
    /// How an exported playlist leaves the app: written to a file or handed to sharing.
    /// </summary>
    public enum ExportPlaylistMode
    {
        FileExport,
        Share,
        // Names the callers use for the file-export mode, in which every metronome starts selected.
        Export = FileExport,
        Transfer = FileExport,
        All = FileExport
    }
}
