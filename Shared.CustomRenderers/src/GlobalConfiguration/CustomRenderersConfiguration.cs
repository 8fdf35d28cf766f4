/*
 * Holds one static colors setting, which stays null until some code assigns it.
 */
namespace Shared.CustomRenderers.GlobalConfiguration
{
    public class CustomRenderersConfiguration
    {
        public static ColorsConfiguration ColorsConfiguration;
    }
}
