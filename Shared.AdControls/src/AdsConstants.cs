/*
 * Single shared constant holding the banner ad height of 50.
 */
namespace Shared.AdControls
{
    public static class AdsConstants
    {
        public const int BannerHeight = 50;
    }
}
