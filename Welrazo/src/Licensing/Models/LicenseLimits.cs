/*
 * Bundles a tier's feature flags with its metronome count cap, its per-metronome sequence cap and
 * the highest playable metronome Id, as LicenseManager computes them.
 */
using Welrazo.Cryptography;
using Welrazo.Licensing.Features;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;

namespace Welrazo.Licensing.Models
{
    public class LicenseLimits
    {
        public ProductFeatures ProductFeatures { get; }
        public int MaxTotalMetronomesCount { get; }
        public int MaxSequencesCountInMetronome { get; }
        public int MaxPlayableMetronomeId { get; }

        public LicenseLimits(
            ProductFeatures productFeatures
            , int maxTotalMetronomesCount
            , int maxSequencesCountInMetronome
            , int maxPlayableMetronomeId)
        {
            ProductFeatures = productFeatures;
            MaxTotalMetronomesCount = maxTotalMetronomesCount;
            MaxSequencesCountInMetronome = maxSequencesCountInMetronome;
            MaxPlayableMetronomeId = maxPlayableMetronomeId;
        }

        /// <summary>
        /// HasFlag needs every bit of the argument set, so combined features test for all of them
        /// at once, and None always returns true.
        /// </summary>
        public bool HasFeature(ProductFeatures productFeature)
        {
            return ProductFeatures.HasFlag(productFeature);
        }
    }
}
