using Welrazo.Licensing.Features;
using Welrazo.Licensing.Models;
using Shared.Billing.Abstractions;
using System.Collections.Generic;

namespace Welrazo.Licensing
{
    /// <summary>
    /// Works out the product features and limits of the license bought by the user.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Returns all the product features enabled for the current license. Results of this method are cached for the sake of performance. Cache can be refreshed by passing appropriate flag into <see cref="GetCurrentLicenseLimits(bool)"/> method or by using <see cref="RefreshCurrentProductFeaturesCache"/> method.
        /// Respective features flags match constants defined in the <see cref="ProductFeatures"/> enumeration.
        /// </summary>
        ProductFeatures GetCurrentLicenseProductFeatures();

        /// <summary>
        /// Returns the collection containing all the product features enabled for the current license alongside all other attributes belonging to each feature.
        /// Supports localization.
        /// </summary>
        ICollection<FeatureDetails> GetCurrentLicenseProductFeatureDetails();

        /// <summary>
        /// Returns the collection containing all the product features enabled for the specified license alongside all other attributes belonging to each feature.
        /// Supports localization.
        /// </summary>
        ICollection<FeatureDetails> GetLicenseProductFeatureDetails(LicenseKind licenseKind);

        /// <summary>
        /// Gets the limitations imposed by the Free license within the app. These are static values.
        /// </summary>
        LicenseLimits GetFreeLicenseLimits();

        /// <summary>
        /// Gets the limitations imposed by the active license within the app. Results of this method are cached for the sake of performance. Cache can be refreshed by passing the <paramref name="shouldCacheProductFeatures"/>
        /// flag or by using the <see cref="RefreshCurrentProductFeaturesCache"/> method.
        /// </summary>
        LicenseLimits GetCurrentLicenseLimits(bool shouldCacheProductFeatures = false);

        /// <summary>
        /// Tells whether the active premium license is close to its end.
        /// </summary>
        bool IsWelrazoPremiumLicenseAboutToEnd();

        /// <summary>
        /// Rebuilds the cached license status from every purchase the store reports;
        /// GetCurrentLicenseStatusDetails returns this cache until the next call.
        /// </summary>
        void UpdateCurrentLicenseStatusDetails(ICollection<InAppBillingPurchase> allPurchases);

        /// <summary>
        /// Returns the cached license status details computed on last <see cref="UpdateCurrentLicenseStatusDetails(ICollection{InAppBillingPurchase})"/> method call.
        /// </summary>
        LicenseStatusDetails GetCurrentLicenseStatusDetails();

        /// <summary>
        /// Gives the license tier now in force; Free applies when no premium tier does.
        /// </summary>
        LicenseKind GetCurrentLicenseKind();

        /// <summary>
        /// Call this after the license changes, or the cached features and limits stay stale.
        /// </summary>
        void RefreshCurrentProductFeaturesCache();
    }
}
