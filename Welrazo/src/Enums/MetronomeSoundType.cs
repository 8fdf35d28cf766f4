/*
 * Each value equals 3 minus the matching beat-pattern code in CrossPlatformConstants; for example,
 * Cowbell is 0 here but its code is 3.
 */
namespace Welrazo.Enums
{
    public enum MetronomeSoundType
    {
        Cowbell, 
        Accent, 
        Helper, 
        NoSound
    }
}
