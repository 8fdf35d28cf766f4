/*
 * Fixed string symbols that name the front and back cameras.
 */
namespace Shared.CameraControl
{
    public static class AssemblyConstants
    {
        public const string FrontCameraSymbol = "FRONT";

        public const string BackCameraSymbol = "BACK";
    }
}
