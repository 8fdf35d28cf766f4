/*
 * Separates a beat that starts a new bar, value 0, from an ordinary quarter-note beat.
 */
namespace Welrazo.Enums
{
    public enum MetronomeBeatType
    {
        NewBar = 0, 
        QuarterNote
    }
}
