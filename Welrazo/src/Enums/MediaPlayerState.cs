/*
 * Lists the player states; Stopped is value 0 and therefore the default of an unset field.
 */
namespace Welrazo.Enums
{
    public enum MediaPlayerState
    {
        Stopped, 
        Playing, 
        Paused
    }
}
