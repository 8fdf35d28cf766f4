/*
 * Contract for showing and hiding banner ads, with a targeting switch and a self-advertisement
 * text and click action.
 */
using System;
namespace Shared.AdControls.Interfaces
{
    public interface IBannerAdDisplayer
    {
        bool IsAdTargetingEnabled { get; set; }

        string SelfAdvertismentTextTitle { get; set; }

        string SelfAdvertismentTextContent { get; set; }

        void ShowBannerAd();

        void HideBannerAd();

        Action SelfAdvertismentClickedAction { get; set; }
    }
}
