/*
 * Marks whether the playlist editor is adding a new playlist or editing an existing one.
 */
namespace Welrazo.Enums
{
    public enum PlaylistEditorMode
    {
        AddingNew, 
        EditingExisting
    }
}
