/*
 * Marks whether a playlist screen adds a new playlist or edits an existing one.
 */
namespace Welrazo.Enums
{
    public enum AddEditPlaylistMode
    {
        Add, 
        Edit
    }
}
