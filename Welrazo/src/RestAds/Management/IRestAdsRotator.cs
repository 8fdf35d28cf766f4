/*
 * Starts rotating banner ads of a given height, each shown for a number of seconds, with an action
 * for self-ad clicks, and stops them with StopRotatingAds.
 */
using System;
using System.Threading.Tasks;

namespace Welrazo.RestAds.Management
{
    public interface IRestAdsRotator
    {
        Task StartRotatingAds(int bannerHeight, int bannerDisplayLengthSeconds, Action selfAdClickedAction);
        void StopRotatingAds();
    }
}
