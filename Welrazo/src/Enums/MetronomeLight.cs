/*
 * Cowbell and Accent share names and their values 0 and 1 with the first two MetronomeSoundType
 * members.
 */
namespace Welrazo.Enums
{
    public enum MetronomeLight
    {
        Cowbell, 
        Accent
    }
}
