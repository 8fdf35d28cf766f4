// Stand-in for the ad network's SDK initializer: it initializes nothing and never has an ad.
using Services;
using Shared.AdControls.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(AdInitializerStandIn))]

namespace Services
{
    public class AdInitializerStandIn : IAdInitializer
    {
        public void InitializeAds(string applicationCode)
        {
        }
    }
}
