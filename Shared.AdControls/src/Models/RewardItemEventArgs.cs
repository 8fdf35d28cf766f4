/*
 * Event data carrying the reward name and amount passed with a rewarded-ad reward.
 */
using System;
namespace Shared.AdControls.Models
{
    public class RewardItemEventArgs : EventArgs
    {
        public string RewardName { get; set; }

        public int RewardValue { get; set; }
    }
}
