/*
 * Stereo placement of a metronome sound; Center, value 0, is the default.
 */
namespace Welrazo.Enums
{
    public enum MetronomeSoundBalance
    {
        Center, 
        Left, 
        Right
    }
}
