/*
 * Contract for starting the ad system from an application code string.
 */
namespace Shared.AdControls.Interfaces
{
    public interface IAdInitializer
    {
        void InitializeAds(string applicationCode);
    }
}
