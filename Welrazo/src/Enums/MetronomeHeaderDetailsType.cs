/*
 * Chooses whether a metronome header shows details of its sequences or of its markers.
 */
namespace Welrazo.Enums
{
    public enum MetronomeHeaderDetailsType
    {
        Sequences, 
        Markers
    }
}
