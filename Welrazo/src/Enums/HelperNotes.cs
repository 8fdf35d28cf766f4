/*
 * None is 1, so a zero value of this type matches no member.
 */
namespace Welrazo.Enums
{
    public enum HelperNotes
    {
        None = 1, 
        Eights, 
        EightNoteTriplets, 
        Sixteens, 
        Quintuplets, 
        Sixtuplets
    }
}
