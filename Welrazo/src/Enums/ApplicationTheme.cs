/*
 * Lists the two themes; Dark is value 0 and therefore the type's default.
 */
namespace Welrazo.Enums
{
    public enum ApplicationTheme
    {
        Dark, 
        Light
    }
}
