/*
 * Works out which license tier the user holds and what that tier unlocks. Purchases come in
 * through UpdateCurrentLicenseStatusDetails, which keeps only the highest-ranked one and stores it
 * encrypted and Base64-encoded under one settings key. Every read decodes that record again, and
 * the tier checks compare its LicenseKind; Time is also granted by a static fallback when no
 * record exists. Each tier maps to a fixed ProductFeatures flag set, and attributes on the enum
 * fields supply descriptions, display order, visibility and numeric limits. Limits combine those
 * attribute values with two free-tier constants and a database lookup, and two methods copy the
 * current flags into a static cache.
 */
using Welrazo.Cryptography;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Licensing.Attributes;
using Welrazo.Licensing.Features;
using Welrazo.Licensing.Models;
using Welrazo.LocalServices;
using Shared.Billing.Abstractions;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welrazo.Licensing
{
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Settings key of the stored record; an empty value under it is read back the same as a
        /// missing key.
        /// </summary>
        const string EncryptedLicenseStatusKey = "EncryptedLicenseStatus";
        /// <summary>
        /// Free-tier caps, used whenever a feature set carries neither the unrestricted nor the
        /// basic limit flag, including the None set of Free.
        /// </summary>
        const int FreeMaxTotalMetronomesCount = 6;
        const int FreeMaxSequencesCountInMetronome = 3;

        /// <summary>
        /// Resources supply feature descriptions, the AES manager encrypts and decrypts the stored
        /// record, and settings persist it.
        /// </summary>
        readonly IResourceManager _resourceManager;
        readonly IAesManager _aesManager;
        readonly IApplicationSettings _settings;

        public LicenseManager(
            IResourceManager resourceManager,
            IAesManager aesManager,
            IApplicationSettings settings)
        {
            _resourceManager = resourceManager;
            _aesManager = aesManager;
            _settings = settings;
        }

        public ProductFeatures GetCurrentLicenseProductFeatures()
        {
            // Any exception while reading the record, such as stored text that is not valid
            // Base64, is logged, and the Free feature set None is returned instead.
            try
            {
                var currentLicenseStatusDetails = GetCurrentLicenseStatusDetails();
                if (HasWelrazoPremiumBasicSubscription(currentLicenseStatusDetails))
                    return GetLicenseProductFeatures(LicenseKind.WelrazoPremiumBasic);
                if (HasWelrazoPremiumProSubscription(currentLicenseStatusDetails))
                    return GetLicenseProductFeatures(LicenseKind.WelrazoPremiumPro);
                // This check is the only one that passes with no stored record, because
                // HasWelrazoPremiumTime falls back to StaticHelpers.HasWelrazoPremium() when
                // the record is null. Keep it after the Basic and Pro checks.
                if (HasWelrazoPremiumTime(currentLicenseStatusDetails))
                    return GetLicenseProductFeatures(LicenseKind.WelrazoPremiumTime);
                if (HasWelrazoPremiumUltimate(currentLicenseStatusDetails))
                    return GetLicenseProductFeatures(LicenseKind.WelrazoPremiumUltimate);
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(LicenseManager)).ConfigureAwait(false);
            }

            // Reached when no tier matched, including when there is no record and the static
            // fallback is false, and after a caught exception.
            return GetLicenseProductFeatures(LicenseKind.Free);
        }

        /// <summary>
        /// Yields one entry per enum member contained in the current flags, in the enum's value
        /// order; unlike GetLicenseProductFeatureDetails it is not sorted by DisplayOrder.
        /// </summary>
        public ICollection<FeatureDetails> GetCurrentLicenseProductFeatureDetails()
        {
            List<FeatureDetails> featureDetailsCollection = new List<FeatureDetails>();
            var currentLicenseProductFeatures = GetCurrentLicenseProductFeatures();
            foreach (var currentEnumMember in Enum.GetValues(currentLicenseProductFeatures.GetType()))
            {
                // None is skipped because HasFlag(None) is true for every value; a member made of
                // several bits is included only when all its bits are set.
                if ((ProductFeatures)currentEnumMember != ProductFeatures.None && currentLicenseProductFeatures.HasFlag((Enum)currentEnumMember))
                    featureDetailsCollection.Add(ExtractProductFeaturesDetails((ProductFeatures)currentEnumMember));
            }

            return featureDetailsCollection;
        }

        /// <summary>
        /// Same selection as the current-license version, but for any tier without reading the
        /// stored record.
        /// </summary>
        public ICollection<FeatureDetails> GetLicenseProductFeatureDetails(LicenseKind licenseKind)
        {
            List<FeatureDetails> featureDetailsCollection = new List<FeatureDetails>();
            var currentLicenseProductFeatures = GetLicenseProductFeatures(licenseKind);
            foreach (var currentEnumMember in Enum.GetValues(currentLicenseProductFeatures.GetType()))
            {
                if ((ProductFeatures)currentEnumMember != ProductFeatures.None && currentLicenseProductFeatures.HasFlag((Enum)currentEnumMember))
                    featureDetailsCollection.Add(ExtractProductFeaturesDetails((ProductFeatures)currentEnumMember));
            }

            // OrderBy is stable, so features with equal DisplayOrder, including the default 0,
            // keep their enum value order.
            return featureDetailsCollection.OrderBy(lf => lf.DisplayOrder).ToList();
        }

        /// <summary>
        /// Builds Free limits straight from the constants without reading the stored record; the
        /// playable Id still comes from the database, e.g. the Id of the sixth metronome returned.
        /// </summary>
        public LicenseLimits GetFreeLicenseLimits()
        {
            return new LicenseLimits(ProductFeatures.None, FreeMaxTotalMetronomesCount
                , FreeMaxSequencesCountInMetronome, GetMaxPlayableMetronomeId(FreeMaxTotalMetronomesCount));
        }

        /// <summary>
        /// Example: Basic carries MaxTotalMetronomesCountBasic, so its count is that field's
        /// ConstraintValue, while Free's None falls through to 6 metronomes and 3 sequences.
        /// </summary>
        public LicenseLimits GetCurrentLicenseLimits(bool shouldCacheProductFeatures = false)
        {
            var currentProductFeatures = GetCurrentLicenseProductFeatures();

            // Within this class the cache is written only here and in
            // RefreshCurrentProductFeaturesCache.
            if (shouldCacheProductFeatures)
            {
                StaticValues.CurrentLicenseProductFeatures = currentProductFeatures;
            }

            var maxTotalMetronomesCount = GetMaxAllowedTotalMetronomesCount(currentProductFeatures);
            var maxSequencesCountInMetronome = GetMaxSequencesCountInMetronome(currentProductFeatures);
            var maxPlayableMetronomeId = GetMaxPlayableMetronomeId(maxTotalMetronomesCount);
            return new LicenseLimits(currentProductFeatures, maxTotalMetronomesCount, maxSequencesCountInMetronome, maxPlayableMetronomeId);
        }

        /// <summary>
        /// Unlike GetCurrentLicenseProductFeatures there is no catch here, so an error reading the
        /// record reaches the caller.
        /// </summary>
        public bool IsWelrazoPremiumLicenseAboutToEnd()
        {
            var licenseStatusDetails = GetCurrentLicenseStatusDetails();
            // Basic, Pro and Ultimate never report an ending; Free and Time both fall through to
            // the offline-time check.
            if (HasWelrazoPremiumBasicSubscription(licenseStatusDetails)
                || HasWelrazoPremiumProSubscription(licenseStatusDetails)
                || HasWelrazoPremiumUltimate(licenseStatusDetails))
            {
                return false;
            }

            // True below one hour: 3599 seconds gives true, 3600 gives false.
            return StaticValues.Settings.RemainingOfflineTimeSeconds < 60 * 60;
        }

        /// <summary>
        /// Replaces the stored record with the highest-ranked purchase.
        /// </summary>
        public void UpdateCurrentLicenseStatusDetails(ICollection<InAppBillingPurchase> allPurchases)
        {
            var currentLicenseStatusDetails = GetLicenseStatusDetailsOfBiggestPurchase(allPurchases);
            if (currentLicenseStatusDetails == null)
            {
                // An empty string rather than a removed key; GetCurrentLicenseStatusDetails reads
                // it as no record, so Time may then apply through its fallback.
                _settings.AddOrUpdateValue(EncryptedLicenseStatusKey, string.Empty);
                return;
            }

            // Serialized, encrypted, then Base64-encoded so the bytes fit a string setting;
            // GetCurrentLicenseStatusDetails undoes these steps in reverse order.
            var serializedLicenseStatusDetails = currentLicenseStatusDetails.SerializeObject();
            var encryptedSerializedLicenseStatusDetails = Convert.ToBase64String(_aesManager.Encrypt(serializedLicenseStatusDetails));
            _settings.AddOrUpdateValue(EncryptedLicenseStatusKey, encryptedSerializedLicenseStatusDetails);
        }

        /// <summary>
        /// Returns null both for a missing key and for an empty value, and decrypts anew on every
        /// call; callers read once and pass the result to several tier checks.
        /// </summary>
        public LicenseStatusDetails GetCurrentLicenseStatusDetails()
        {
            if (!_settings.Contains(EncryptedLicenseStatusKey))
            {
                return null;
            }

            var encryptedLicenseStatusDetails = _settings.GetValue<string>(EncryptedLicenseStatusKey);
            if (string.IsNullOrEmpty(encryptedLicenseStatusDetails))
            {
                return null;
            }

            // Throws for text that is not valid Base64; of the callers here, only
            // GetCurrentLicenseProductFeatures catches that.
            byte[] licenseStatusDetailsCipherBytes = Convert.FromBase64String(encryptedLicenseStatusDetails);
            var licenseStatusDetailsString = _aesManager.Decrypt(licenseStatusDetailsCipherBytes);

            return licenseStatusDetailsString.DeserializeObject<LicenseStatusDetails>();
        }

        /// <summary>
        /// Same check order as GetCurrentLicenseProductFeatures, so the two agree on the tier, but
        /// without its catch.
        /// </summary>
        public LicenseKind GetCurrentLicenseKind()
        {
            var currentLicenseStatusDetails = GetCurrentLicenseStatusDetails();
            if (HasWelrazoPremiumBasicSubscription(currentLicenseStatusDetails))
            {
                return LicenseKind.WelrazoPremiumBasic;
            }

            if (HasWelrazoPremiumProSubscription(currentLicenseStatusDetails))
            {
                return LicenseKind.WelrazoPremiumPro;
            }

            if (HasWelrazoPremiumTime(currentLicenseStatusDetails))
            {
                return LicenseKind.WelrazoPremiumTime;
            }

            if (HasWelrazoPremiumUltimate(currentLicenseStatusDetails))
            {
                return LicenseKind.WelrazoPremiumUltimate;
            }
         
            return LicenseKind.Free;
        }

        public void RefreshCurrentProductFeaturesCache()
        {
            // Recomputes the flags from the stored record each time it is called.
            StaticValues.CurrentLicenseProductFeatures = GetCurrentLicenseProductFeatures();
        }

        /// <summary>
        /// Each tier maps to a fixed flag set; Free and any unlisted kind give None, so every limit
        /// then falls back to the free constants.
        /// </summary>
        private ProductFeatures GetLicenseProductFeatures(LicenseKind licenseKind)
        {
            switch (licenseKind)
            {
                // Only tier using the Basic count flags; it and Pro are the only ones holding
                // FreezesOfflineTime.
                case LicenseKind.WelrazoPremiumBasic:
                    return ProductFeatures.FreezesOfflineTime
                        | ProductFeatures.CanWorkOffline
                        | ProductFeatures.AdsTurnedOff
                        | ProductFeatures.MaxTotalMetronomesCountBasic
                        | ProductFeatures.MaxSequencesCountInMetronomeBasic
                        | ProductFeatures.AudioTrackSupport
                        | ProductFeatures.FullPracticeMode
                        | ProductFeatures.AllLoopsDiscounted
                        | ProductFeatures.WelrazoCloudPlaylistsBackup;
                // Only tier with AllLoopsAvailable; Basic, Time and Ultimate get
                // AllLoopsDiscounted instead.
                case LicenseKind.WelrazoPremiumPro:
                    return  ProductFeatures.FreezesOfflineTime 
                        | ProductFeatures.CanWorkOffline 
                        | ProductFeatures.AdsTurnedOff 
                        | ProductFeatures.MaxTotalMetronomesCountUnrestricted 
                        | ProductFeatures.MaxSequencesCountInMetronomeUnrestricted 
                        | ProductFeatures.AudioTrackSupport 
                        | ProductFeatures.AudioTrackMetronomeSupport 
                        | ProductFeatures.FullPracticeMode
                        | ProductFeatures.AllLoopsAvailable 
                        | ProductFeatures.AudioPrompter 
                        | ProductFeatures.RemoteController 
                        | ProductFeatures.StudioExport
                        | ProductFeatures.WelrazoCloudPlaylistsBackup
                        | ProductFeatures.PremiumSupport;
                case LicenseKind.WelrazoPremiumTime:
                    return ProductFeatures.CanWorkOffline 
                        | ProductFeatures.AdsTurnedOff 
                        | ProductFeatures.MaxTotalMetronomesCountUnrestricted 
                        | ProductFeatures.MaxSequencesCountInMetronomeUnrestricted 
                        | ProductFeatures.AudioTrackSupport 
                        | ProductFeatures.AudioTrackMetronomeSupport 
                        | ProductFeatures.FullPracticeMode
                        | ProductFeatures.AllLoopsDiscounted
                        | ProductFeatures.AudioPrompter 
                        | ProductFeatures.RemoteController 
                        | ProductFeatures.StudioExport
                        | ProductFeatures.WelrazoCloudPlaylistsBackup;
                // Only tier holding GrantsWelrazoPoints and PurchasesMenuRemoved; it and Pro are
                // the ones with PremiumSupport.
                case LicenseKind.WelrazoPremiumUltimate:
                    return  ProductFeatures.CanWorkOffline 
                        | ProductFeatures.AdsTurnedOff
                        | ProductFeatures.GrantsWelrazoPoints
                        | ProductFeatures.MaxTotalMetronomesCountUnrestricted 
                        | ProductFeatures.MaxSequencesCountInMetronomeUnrestricted 
                        | ProductFeatures.AudioTrackSupport 
                        | ProductFeatures.AudioTrackMetronomeSupport 
                        | ProductFeatures.FullPracticeMode
                        | ProductFeatures.AllLoopsDiscounted 
                        | ProductFeatures.AudioPrompter 
                        | ProductFeatures.RemoteController 
                        | ProductFeatures.StudioExport
                        | ProductFeatures.WelrazoCloudPlaylistsBackup
                        | ProductFeatures.PremiumSupport
                        | ProductFeatures.PurchasesMenuRemoved;
                case LicenseKind.Free:
                default:
                    return ProductFeatures.None;
            }
        }

        /// <summary>
        /// Reads four attributes off one enum member; each missing attribute leaves its default: no
        /// descriptions, order 0, no constraint value, visible.
        /// </summary>
        private FeatureDetails ExtractProductFeaturesDetails(ProductFeatures currentEnumMember)
        {
            string shortDescription = null;
            string longDescription = null;
            int displayOrder = 0;
            int? constraintValue = null;
            bool isVisibleToUser = true;

            var purchaseDescriptionsResourcesAttribute = currentEnumMember.GetAttribute<PurchaseDescriptionsResourcesAttribute>();
            var displayOrderAttribute = currentEnumMember.GetAttribute<DisplayOrderAttribute>();
            var constraintValueAttribute = currentEnumMember.GetAttribute<ConstraintValueAttribute>();
            var isVibleToUserAttribute = currentEnumMember.GetAttribute<IsVisibleToUserAttribute>();
            if (purchaseDescriptionsResourcesAttribute != null)
            {
                // A description is set only when its resource exists, and the resource text is
                // then formatted with the matching parameter as argument {0}.
                if (_resourceManager.HasString(purchaseDescriptionsResourcesAttribute.ShortDescriptionResourceName))
                {
                    shortDescription = string.Format(_resourceManager.GetString(purchaseDescriptionsResourcesAttribute.ShortDescriptionResourceName),
                        purchaseDescriptionsResourcesAttribute.ShortDescriptionResourceInterpolationParameter);
                }
                if (_resourceManager.HasString(purchaseDescriptionsResourcesAttribute.LongDescriptionResourceName))
                {
                    longDescription = string.Format(_resourceManager.GetString(purchaseDescriptionsResourcesAttribute.LongDescriptionResourceName),
                        purchaseDescriptionsResourcesAttribute.LongDescriptionResourceInterpolationParameter);
                }
            }

            displayOrder = displayOrderAttribute?.Order ?? 0;
            constraintValue = constraintValueAttribute?.ConstraintValue;
            // An absent attribute means visible, matching the attribute's own default argument.
            isVisibleToUser = isVibleToUserAttribute?.IsVisibleToUser ?? true;

            return new FeatureDetails(currentEnumMember, shortDescription, longDescription, displayOrder, constraintValue, isVisibleToUser);
        }

        private int GetMaxAllowedTotalMetronomesCount(ProductFeatures features)
        {
            // Unrestricted is tested before Basic, so a set holding both takes the unrestricted
            // value; the chosen field must carry ConstraintValueAttribute, or .Value throws
            // InvalidOperationException.
            if (features.HasFlag(ProductFeatures.MaxTotalMetronomesCountUnrestricted))
            {
                return ExtractProductFeaturesDetails(ProductFeatures.MaxTotalMetronomesCountUnrestricted).ConstraintValue.Value;
            }

            if (features.HasFlag(ProductFeatures.MaxTotalMetronomesCountBasic))
            {
                return ExtractProductFeaturesDetails(ProductFeatures.MaxTotalMetronomesCountBasic).ConstraintValue.Value;
            }

            return FreeMaxTotalMetronomesCount;
        }

        private int GetMaxSequencesCountInMetronome(ProductFeatures features)
        {
            // Same rule as the metronome count: unrestricted beats basic, the field needs a
            // ConstraintValueAttribute, and neither flag gives 3.
            if (features.HasFlag(ProductFeatures.MaxSequencesCountInMetronomeUnrestricted))
            {
                return ExtractProductFeaturesDetails(ProductFeatures.MaxSequencesCountInMetronomeUnrestricted).ConstraintValue.Value;
            }

            if (features.HasFlag(ProductFeatures.MaxSequencesCountInMetronomeBasic))
            {
                return ExtractProductFeaturesDetails(ProductFeatures.MaxSequencesCountInMetronomeBasic).ConstraintValue.Value;
            }

            return FreeMaxSequencesCountInMetronome;
        }
        /// <summary>
        /// Takes the Id of the last metronome among the first maxTotalMetronomesCount the database
        /// returns, e.g. the sixth for a cap of 6; an empty result, or a cap of int.MaxValue, which
        /// skips the query, gives int.MaxValue.
        /// </summary>
        private int GetMaxPlayableMetronomeId(int maxTotalMetronomesCount)
        {
            int maxId = 0;
            if (maxTotalMetronomesCount < int.MaxValue)
            {
                maxId = StaticValues.Database.SelectFirstTopMetronomes(maxTotalMetronomesCount).LastOrDefault()?.Id ?? int.MaxValue;
            } 
            else
            {
                maxId = int.MaxValue;
            }

            return maxId;
        }

        /// <summary>
        /// Ranks purchases by tier, not by collection order: a one-time Ultimate product beats Pro,
        /// and Pro beats Basic; within a tier the first match in enumeration order is used.
        /// Unrecognized product IDs are ignored, so a list of only those gives null, and Time or
        /// Free records are never produced here.
        /// </summary>
        private LicenseStatusDetails GetLicenseStatusDetailsOfBiggestPurchase(ICollection<InAppBillingPurchase> allPurchases)
        {
            if (allPurchases == null || !allPurchases.Any())
                return null;

            var unlimitedUltimateOneTimePayment = allPurchases.FirstOrDefault(p => p.ProductId == "welrazo.time.forever"
                || p.ProductId == "welrazo.time.unlimited");
            if (unlimitedUltimateOneTimePayment != null)
            {
                // StatusUpdateDateUTC records when this record was built, while TransactionDateUTC
                // keeps the purchase's own time.
                return new LicenseStatusDetails()
                {
                    LicenseKind = LicenseKind.WelrazoPremiumUltimate,
                    ProductId = unlimitedUltimateOneTimePayment.ProductId,
                    PurchaseToken = unlimitedUltimateOneTimePayment.PurchaseToken,
                    TransactionDateUTC = unlimitedUltimateOneTimePayment.TransactionDateUtc,
                    StatusUpdateDateUTC = DateTime.Now.ToUniversalTime()
                };
            }

            var proSubscription = allPurchases.FirstOrDefault(p => p.ProductId == "welrazo.subscription.pro"
                 || p.ProductId == "welrazo.subscriptionios.pro");
            if (proSubscription != null)
            {
                return new LicenseStatusDetails()
                {
                    LicenseKind = LicenseKind.WelrazoPremiumPro,
                    ProductId = proSubscription.ProductId,
                    PurchaseToken = proSubscription.PurchaseToken,
                    TransactionDateUTC = proSubscription.TransactionDateUtc,
                    StatusUpdateDateUTC = DateTime.Now.ToUniversalTime()
                };
            }

            var basicSubscription = allPurchases.FirstOrDefault(p => p.ProductId == "welrazo.subscription.basic"
                 || p.ProductId == "welrazo.subscriptionios.basic");
            if (basicSubscription != null)
            {
                return new LicenseStatusDetails()
                {
                    LicenseKind = LicenseKind.WelrazoPremiumBasic,
                    ProductId = basicSubscription.ProductId,
                    PurchaseToken = basicSubscription.PurchaseToken,
                    TransactionDateUTC = basicSubscription.TransactionDateUtc,
                    StatusUpdateDateUTC = DateTime.Now.ToUniversalTime()
                };
            }

            return null;
        }

        #region License kind helpers
        /// <summary>
        /// A null record means nothing is stored, so this check and the Pro and Ultimate checks
        /// return false; only the Time check has a fallback.
        /// </summary>
        private bool HasWelrazoPremiumBasicSubscription(LicenseStatusDetails licenseStatusDetails)
        {
            if (licenseStatusDetails == null)
            {
                return false;
            }

            return licenseStatusDetails.LicenseKind == LicenseKind.WelrazoPremiumBasic;
        }

        private bool HasWelrazoPremiumProSubscription(LicenseStatusDetails licenseStatusDetails)
        {
            if (licenseStatusDetails == null)
            {
                return false;
            }

            return licenseStatusDetails.LicenseKind == LicenseKind.WelrazoPremiumPro;
        }

        /// <summary>
        /// A null record defers to StaticHelpers.HasWelrazoPremium(), so Time can apply without
        /// any stored purchase.
        /// </summary>
        private bool HasWelrazoPremiumTime(LicenseStatusDetails licenseStatusDetails)
        {
            if (licenseStatusDetails == null)
            {
                return StaticHelpers.HasWelrazoPremium();
            }

            return licenseStatusDetails.LicenseKind == LicenseKind.WelrazoPremiumTime;
        }

        private bool HasWelrazoPremiumUltimate(LicenseStatusDetails licenseStatusDetails)
        {
            if (licenseStatusDetails == null)
            {
                return false;
            }

            return licenseStatusDetails.LicenseKind == LicenseKind.WelrazoPremiumUltimate;
        }
        #endregion
    }
}
