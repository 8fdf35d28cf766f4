/*
 * Three phases a pan gesture reports: Started, Moving, Ended.
 */
namespace Shared.CustomRenderers.Enums
{
    public enum PanGestureMotion
    {
        Started,
        Moving,
        Ended
    }
}
