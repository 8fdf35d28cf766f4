/*
 * Flags enum of license features, in which each feature owns one bit from 1 << 0 to 1 << 18, so a
 * license's feature set combines by bitwise OR. Attributes attach per-feature data: DisplayOrder,
 * resource names with an optional interpolation parameter in PurchaseDescriptionsResources, a
 * numeric limit in ConstraintValue, and IsVisibleToUser(false) on FreezesOfflineTime.
 */
using Welrazo.Licensing.Attributes;
using System;

namespace Welrazo.Licensing.Features
{
    /// <summary>
    /// With [Flags], ToString lists the names of all set bits for a combined value. Because every
    /// member is a distinct power of two, a bitwise test for one feature never matches another.
    /// </summary>
    [Flags]
    public enum ProductFeatures
    {
        /// <summary>
        /// None is the empty set. value.HasFlag(None) is true for any value, so compare with None
        /// by equality instead.
        /// </summary>
        None = 0,

        /// <summary>
        /// This is the only member with no DisplayOrder and no resource names.
        /// </summary>
        [IsVisibleToUser(false)]
        FreezesOfflineTime = 1 << 0, // A special feature available in some premium licenses that freezes the whole offline mode time until the license is renewed again.

        /// <summary>
        /// For every displayed member, DisplayOrder equals the member's bit shift: CanWorkOffline
        /// is 1 &lt;&lt; 1 with order 1, and PurchasesMenuRemoved is 1 &lt;&lt; 18 with order 18.
        /// </summary>
        [DisplayOrder(1)]
        [PurchaseDescriptionsResources("LicenseFeatureCanWorkOffline")]
        CanWorkOffline = 1 << 1,

        [DisplayOrder(2)]
        [PurchaseDescriptionsResources("LicenseFeatureAdsTurnedOff")]
        AdsTurnedOff = 1 << 2,

        /// <summary>
        /// The constraint value 900 is the number of Welrazo points this feature grants.
        /// </summary>
        [DisplayOrder(3)]
        [PurchaseDescriptionsResources("LicenseFeatureGrantsWelrazoPoints", longDescriptionResourceName: "LicenseFeatureGrantsWelrazoPointsDesc", shortDescriptionResourceInterpolationParameter: 900)]
        [ConstraintValue(900)]
        GrantsWelrazoPoints = 1 << 3,

        /// <summary>
        /// The count limits come in Basic and Unrestricted pairs. The Basic member carries the
        /// finite limit, here 20, in ConstraintValue, and its interpolation parameter repeats that
        /// number as the string "20", whereas GrantsWelrazoPoints passes 900 as an int.
        /// </summary>
        [DisplayOrder(4)]
        [PurchaseDescriptionsResources("LicenseFeatureMaxTotalMetronomesCount", shortDescriptionResourceInterpolationParameter: "20")]
        [ConstraintValue(20)]
        MaxTotalMetronomesCountBasic = 1 << 4,

        /// <summary>
        /// int.MaxValue is the largest int, so no int count can exceed this constraint value.
        /// </summary>
        [DisplayOrder(5)]
        [PurchaseDescriptionsResources("LicenseFeatureMaxTotalMetronomesCountUnrestricted")]
        [ConstraintValue(int.MaxValue)]
        MaxTotalMetronomesCountUnrestricted = 1 << 5,

        /// <summary>
        /// "6" repeats ConstraintValue(6) as a string, and the resource
        /// "LicenseFeatureMetronomeSequencesDesc" is shared with the Unrestricted member below.
        /// </summary>
        [DisplayOrder(6)]
        [PurchaseDescriptionsResources("LicenseFeatureMaxSequencesCountInMetronome", "LicenseFeatureMetronomeSequencesDesc", "6")]
        [ConstraintValue(6)]
        MaxSequencesCountInMetronomeBasic = 1 << 6,

        [DisplayOrder(7)]
        [PurchaseDescriptionsResources("LicenseFeatureMaxSequencesCountInMetronomeUnrestricted", "LicenseFeatureMetronomeSequencesDesc")]
        [ConstraintValue(int.MaxValue)]
        MaxSequencesCountInMetronomeUnrestricted = 1 << 7,

        /// <summary>
        /// From here to the end, each feature names two resources and has no ConstraintValue.
        /// </summary>
        [DisplayOrder(8)]
        [PurchaseDescriptionsResources("LicenseFeatureAudioTrackSupport", "LicenseFeatureAudioTrackSupportDesc")]
        AudioTrackSupport = 1 << 8,

        [DisplayOrder(9)]
        [PurchaseDescriptionsResources("LicenseFeatureAudioTrackMetronomeSupport", "LicenseFeatureAudioTrackMetronomeSupportDesc")]
        AudioTrackMetronomeSupport = 1 << 9,

        [DisplayOrder(10)]
        [PurchaseDescriptionsResources("LicenseFeatureFullPracticeMode", "LicenseFeatureFullPracticeModeDesc")]
        FullPracticeMode = 1 << 10,

        [DisplayOrder(11)]
        [PurchaseDescriptionsResources("LicenseFeatureAllLoopsAvailable", "LicenseFeatureAllLoopsAvailableDesc")]
        AllLoopsAvailable = 1 << 11,

        [DisplayOrder(12)]
        [PurchaseDescriptionsResources("LicenseFeatureAllLoopsDiscounted", "LicenseFeatureAllLoopsDiscountedDesc")]
        AllLoopsDiscounted = 1 << 12,

        [DisplayOrder(13)]
        [PurchaseDescriptionsResources("LicenseFeatureAudioPrompter", "LicenseFeatureAudioPrompterDesc")]
        AudioPrompter = 1 << 13,

        [DisplayOrder(14)]
        [PurchaseDescriptionsResources("LicenseFeatureRemoteController", "LicenseFeatureRemoteControllerDesc")]
        RemoteController = 1 << 14,

        [DisplayOrder(15)]
        [PurchaseDescriptionsResources("LicenseFeatureStudioExport", "LicenseFeatureStudioExportDesc")]
        StudioExport = 1 << 15,

        [DisplayOrder(16)]
        [PurchaseDescriptionsResources("LicenseFeatureWelrazoCloudPlaylistsBackup", "LicenseFeatureWelrazoCloudPlaylistsBackupDesc")]
        WelrazoCloudPlaylistsBackup = 1 << 16,

        [DisplayOrder(17)]
        [PurchaseDescriptionsResources("LicenseFeaturePremiumSupport", "LicenseFeaturePremiumSupportDesc")]
        PremiumSupport = 1 << 17,

        /// <summary>
        /// The highest bit in use is 1 &lt;&lt; 18 (262144). In this int-backed enum, bits 19 to 30
        /// remain free, while 1 &lt;&lt; 31 would yield a negative value.
        /// </summary>
        [DisplayOrder(18)]
        [PurchaseDescriptionsResources("LicenseFeaturePurchasesMenuRemoved", "LicenseFeaturePurchasesMenuRemovedDesc")]
        PurchasesMenuRemoved = 1 << 18,
    }
}
