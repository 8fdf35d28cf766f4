/*
 * Defines TempFileLocation, an enum with two values: Internal and External.
 */
namespace  Shared.PlatformComponents.GenericTasksLauncher.Enums
{
    public enum TempFileLocation
    {
        Internal,
        External
    }
}
