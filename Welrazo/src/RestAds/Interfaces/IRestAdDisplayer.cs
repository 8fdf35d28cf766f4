/*
 * Shows a RestAdView as a banner of the given height, and hides it again.
 */
using Welrazo.RestAds.Views;

namespace Welrazo.RestAds.Interfaces
{
    public interface IRestAdDisplayer
    {
        void ShowRestBannerAd(RestAdView adView, int bannerHeight);
        void HideRestBannerAd();
    }
}
