namespace Welrazo.ViewModels
{
    /// <summary>
    /// How an exported playlist leaves the app: written to a file or handed to sharing.
    /// </summary>
    public enum ExportPlaylistMode
    {
        FileExport,
        Share
    }
}
