/*
 * Two size values, Normal and Mini, declared in that order.
 */
namespace Shared.CustomRenderers.Enums{
    public enum CircledButtonSize
    {
        Normal,
        Mini
    }
}
