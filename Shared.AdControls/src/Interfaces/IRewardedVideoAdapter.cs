/*
 * Contract for rewarded video ads where loading and showing are separate calls, IsAdLoaded reports
 * readiness, and events report load, failure, opening, closing and reward.
 */
using System;
using Shared.AdControls.Models;
namespace Shared.AdControls.Interfaces
{
    public interface IRewardedVideoAdapter
    {
        bool IsAdTargetingEnabled { get; set; }

        bool IsAdLoaded { get; }

        event EventHandler<RewardItemEventArgs> OnRewarded;

        event EventHandler OnRewardedVideoAdClosed;

        event EventHandler OnRewardedVideoAdFailedToLoad;

        event EventHandler OnRewardedVideoAdLoaded;

        event EventHandler OnRewardedVideoAdOpened;

        void LoadRewardedVideoAd();

        void ShowAd();
    }
}
