/*
 * Sells practice loops and fetches their audio. Two prevalidation methods check that the user is
 * signed in to the cloud and that the session still answers an ownership query. Three purchase
 * methods (points, store money, free) record the loop locally through
 * InsertPracticeLoopPurchaseAsync and post interaction and analytics events in discarded
 * background tasks. Two download methods fetch loop details and the binary, add a metronome entry
 * to a playlist, and convert a temp download into a .loop file under AudioTracks. Each public
 * method catches exceptions, logs them and returns a LoopDownloaderResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrazo.Analytics.Engine;
using Welrazo.WelrazoCloud;
using Welrazo.Cryptography;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Mappers;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.Models;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.Repositories;
using Welrazo.PracticeLoops.RestClient;
using Welrazo.RestAds.Providers;
using Shared.Billing.Service;
using Shared.FilePicker.Interfaces;
using Shared.NativeDialogs.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using static Welrazo.PracticeLoops.Models.LoopInteractionType;
using static Welrazo.Strings.AppResources;

namespace Welrazo.PracticeLoops.Services
{
    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Service that handles Welrazo Loops purchases (money and CP) and downloads their content.
    /// Also performs prevalidation routines for Welrazo Loops purchases.
    /// </summary>
    public sealed class LoopDownloaderService : ILoopDownloaderService
    {
        /// <summary>
        /// Passed as the purchase currency in the interaction event for points purchases, where
        /// there is no store currency code.
        /// </summary>
        private const string WelrazoPointsCurrencySymbol = "CP";

        /// <summary>
        /// Each dependency is wrapped in a Lazy built from a factory, so it is created only on
        /// first access through the matching property below. The default Lazy mode runs each
        /// factory at most once, even when the background event tasks read a property at the same
        /// time as the caller.
        /// </summary>
        private readonly Lazy<IWelrazoPointsManager> _welrazoPointsManager;
        private readonly Lazy<IWelrazoCloudManager> _welrazoCloudManager;
        private readonly Lazy<IWelrazoLoopsApiManager> _welrazoLoopsApiManager;
        private readonly Lazy<IWelrazoCloudLoopsApiManager> _welrazoCloudLoopsApiManager;
        private readonly Lazy<IBillingService> _billingService;
        private readonly Lazy<ILicenseManager> _licenseManager;
        private readonly Lazy<IPracticeLoopsPurchasesRepository> _practiceLoopsPurchasesRepository;
        private readonly Lazy<IRestAdsSettingsProvider> _restAdsSettingsProvider;
        private readonly Lazy<IGenericTasksLauncher> _genericTasksLauncher;
        private readonly Lazy<IFlatMapper> _flatMapper;
        private readonly Lazy<IAesManager> _aesManager;
        private readonly Lazy<IAudioConverter> _mp3AudioConverter;
        private readonly Lazy<ILocalFileManager> _localFileManager;
        private readonly Lazy<IToastDisplayer> _toastDisplayer;
        private readonly Lazy<IAnalyticsEventLogger> _analyticsEventLogger;

        /// <summary>
        /// Reading a property runs the factory on first use. A factory exception is cached by Lazy,
        /// so every later read rethrows it into the calling method's try/catch.
        /// </summary>
        private IWelrazoPointsManager WelrazoPointsManager => _welrazoPointsManager.Value;
        private IWelrazoCloudManager WelrazoCloudManager => _welrazoCloudManager.Value;
        private IWelrazoLoopsApiManager WelrazoLoopsApiManager => _welrazoLoopsApiManager.Value;
        private IWelrazoCloudLoopsApiManager WelrazoCloudLoopsApiManager => _welrazoCloudLoopsApiManager.Value;
        private IBillingService BillingService => _billingService.Value;
        private ILicenseManager LicenseManager => _licenseManager.Value;
        private IPracticeLoopsPurchasesRepository PracticeLoopsPurchasesRepository => _practiceLoopsPurchasesRepository.Value;
        private IRestAdsSettingsProvider RestAdsSettingsProvider => _restAdsSettingsProvider.Value;
        private IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;
        private IFlatMapper FlatMapper => _flatMapper.Value;
        private IAesManager AesManager => _aesManager.Value;
        private IAudioConverter Mp3AudioConverter => _mp3AudioConverter.Value;
        private ILocalFileManager LocalFileManager => _localFileManager.Value;
        private IToastDisplayer ToastDisplayer => _toastDisplayer.Value;
        private IAnalyticsEventLogger AnalyticsEventLogger => _analyticsEventLogger.Value;

        /// <summary>
        /// Only stores the factories and resolves no dependency here, so building the service
        /// cannot fail because of a dependency. A null factory makes the Lazy constructor throw
        /// ArgumentNullException.
        /// </summary>
        public LoopDownloaderService(Func<IWelrazoPointsManager> welrazoPointsManagerFactory, Func<IWelrazoCloudManager> welrazoCloudManagerFactory, Func<IWelrazoLoopsApiManager> welrazoLoopsApiManagerFactory, Func<IWelrazoCloudLoopsApiManager> welrazoCloudLoopsApiManagerFactory, Func<IBillingService> billingServiceFactory, Func<ILicenseManager> licenseManagerFactory, Func<IPracticeLoopsPurchasesRepository> practiceLoopsPurchasesRepositoryFactory, Func<IRestAdsSettingsProvider> restAdsSettingsProviderFactory, Func<IGenericTasksLauncher> genericTasksLauncherFactory, Func<IFlatMapper> flatMapperFactory, Func<IAesManager> aesManagerFactory, Func<IAudioConverter> mp3AudioConverterFactory, Func<ILocalFileManager> localFileManagerFactory, Func<IToastDisplayer> toastDisplayerFactory, Func<IAnalyticsEventLogger> analyticsEventLoggerFactory)
        {
            _welrazoPointsManager = new Lazy<IWelrazoPointsManager>(welrazoPointsManagerFactory);
            _welrazoCloudManager = new Lazy<IWelrazoCloudManager>(welrazoCloudManagerFactory);
            _welrazoLoopsApiManager = new Lazy<IWelrazoLoopsApiManager>(welrazoLoopsApiManagerFactory);
            _welrazoCloudLoopsApiManager = new Lazy<IWelrazoCloudLoopsApiManager>(welrazoCloudLoopsApiManagerFactory);
            _billingService = new Lazy<IBillingService>(billingServiceFactory);
            _licenseManager = new Lazy<ILicenseManager>(licenseManagerFactory);
            _practiceLoopsPurchasesRepository = new Lazy<IPracticeLoopsPurchasesRepository>(practiceLoopsPurchasesRepositoryFactory);
            _restAdsSettingsProvider = new Lazy<IRestAdsSettingsProvider>(restAdsSettingsProviderFactory);
            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(genericTasksLauncherFactory);
            _flatMapper = new Lazy<IFlatMapper>(flatMapperFactory);
            _aesManager = new Lazy<IAesManager>(aesManagerFactory);
            _mp3AudioConverter = new Lazy<IAudioConverter>(mp3AudioConverterFactory);
            _localFileManager = new Lazy<ILocalFileManager>(localFileManagerFactory);
            _toastDisplayer = new Lazy<IToastDisplayer>(toastDisplayerFactory);
            _analyticsEventLogger = new Lazy<IAnalyticsEventLogger>(analyticsEventLoggerFactory);
        }

        /// <summary>
        /// Performs prevalidation for purchasing a Welrazo Loops with Welrazo Points.
        /// This includes events like showing proper messages depending on the current state of the user.
        /// </summary>
        /// <returns>Awaitable task returning the validation result.</returns>
        public async Task<LoopDownloaderResult> PrevalidateWelrazoPointsPurchaseAsync(Guid loopId, int welrazoPointsPrice, CancellationToken cancellationToken = default(CancellationToken))
        {
            // There are two gates in order: the user must be signed in, then an ownership probe
            // must return a known status. Any failing gate returns false so the caller stops
            // before spending points.
            try
            {
                // Event: user is not logged to Welrazo Cloud account.
                if (!WelrazoCloudManager.IsUserLoggedToTheWelrazoCloud)
                {
                    // Both answers return false. Accepting only starts the browser sign-in, and
                    // the purchase has to be started again once the session exists.
                    bool userAcceptedCloudSignInDialog = await DialogHelpers.ShowYesNoMessageDialog(AchievementRewardsCloudRequiredHeader, PurchaseLoopDialogWelrazoCloudRequiredDesc);
                    if (userAcceptedCloudSignInDialog)
                    {
                        // Stores the sign-in origin and this loop id in settings before the
                        // browser opens.
                        OpenBrowserForWelrazoCloudLogin(loopId);
                        return new LoopDownloaderResult(false);
                    }
                    return new LoopDownloaderResult(false);
                }

                // Event: Welrazo Cloud session renovation is needed.
                if ((await WelrazoCloudLoopsApiManager.GetLoopOwnershipInfoAsync(loopId, cancellationToken).ConfigureAwait(false)).LoopOwnershipStatus == LoopOwnershipStatus.Unknown)
                {
                    // An Unknown ownership status is taken to mean the cloud session has expired.
                    // The user is told by toast and sent through sign-in again.
                    ToastDisplayer.ShowToast(WelrazoCloudSessionExpired);
                    OpenBrowserForWelrazoCloudLogin(loopId);
                    return new LoopDownloaderResult(false);
                }

                // Reached only when the user is signed in and the probe returned any status other
                // than Unknown, Owned included.
                return new LoopDownloaderResult(true);
            }
            catch (Exception ex)
            {
                // Any exception, from the dialog or the network, is logged and yields a plain
                // false with no title or message.
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                return new LoopDownloaderResult(false);
            }
        }

        /// <summary>
        /// Performs prevalidation for purchasing a Welrazo Loops with money.
        /// This includes events like showing proper messages depending on the current state of the user.
        /// </summary>
        /// <returns>Awaitable task returning the validation result.</returns>
        public async Task<LoopDownloaderResult> PrevalidateMoneyPurchaseAsync(Guid loopId, CancellationToken cancellationToken = new CancellationToken())
        {
            // Unlike the points check, this check lets a signed-out user continue after confirming
            // the dialog. Only a signed-in user gets the ownership probe.
            try
            {
                // Starts as true so a signed-in user skips the dialog and falls through to the
                // session probe.
                bool userAcceptedCloudSignInDialog = true;

                if (!WelrazoCloudManager.IsUserLoggedToTheWelrazoCloud)
                {
                    // The dialog's result decides whether to continue. Its extra sign-in button
                    // opens the browser login directly.
                    userAcceptedCloudSignInDialog = await ShowNoWelrazoCloudAccountDialog(loopId);
                }

                // For example, a signed-out user who answers No ends here with false. One who
                // answers Yes passes this check and, still signed out, skips the probe below and
                // gets true.
                if (userAcceptedCloudSignInDialog == false)
                {
                    return new LoopDownloaderResult(false);
                }

                // Event: Welrazo Cloud session renovation is needed.
                if (WelrazoCloudManager.IsUserLoggedToTheWelrazoCloud)
                {
                    if ((await WelrazoCloudLoopsApiManager.GetLoopOwnershipInfoAsync(loopId, cancellationToken)).LoopOwnershipStatus == LoopOwnershipStatus.Unknown)
                    {
                        ToastDisplayer.ShowToast(WelrazoCloudSessionExpired);
                        OpenBrowserForWelrazoCloudLogin(loopId);
                        return new LoopDownloaderResult(false);
                    }
                }

                // True means either a signed-in user with a live session, or a signed-out user who
                // chose to continue.
                return new LoopDownloaderResult(true);
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                // Same as in the points prevalidation: the exception is logged and a bare false is
                // returned.
                return new LoopDownloaderResult(false);
            }
        }

        /// <summary>
        /// Spends Welrazo Points for purchasing contents of a Welrazo Loop with the specified id.
        /// </summary>
        /// <param name="purchasingLoopId">Unique ID of the Welrazo Loop that is being purchased.</param>
        /// <param name="priceTier">Tier Price of the Welrazo Loop</param>
        /// <param name="progressMessagesCallback">Callback to invoke when there are progress status messages to be shown.</param>
        /// <returns>Awaitable task returning the purchase result.</returns>
        public async Task<LoopDownloaderResult> PurchaseContentWithWelrazoPointsAsync(Guid purchasingLoopId, byte priceTier, Action<string> progressMessagesCallback)
        {
            // The numbered steps must run in this order. Pending local points are pushed first so
            // the cloud balance is current before eligibility is checked, and the spend is posted
            // only after the price is known.
            try
            {
                // 1. Register pending Welrazo Points synchronization to the cloud account
                progressMessagesCallback?.Invoke(AchievementsBrowserPointsSynchronization);
                // Uploads the locally accumulated, not yet synchronized points. If the upload
                // fails, nothing has been spent and the user is asked to check the connection.
                if (!await WelrazoCloudManager.UploadPendingSynchronizationWelrazoPoints(WelrazoPointsManager.GetPendingSynchronizationWelrazoPointsAmount()).ConfigureAwait(false))
                {
                    return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
                }
                // Reset only after a successful upload, so a failed upload keeps the pending
                // amount for the next attempt.
                WelrazoPointsManager.ResetPendingSynchronizationWelrazoPoints();

                // 2. Check that user has sufficient Points for this purchase
                progressMessagesCallback?.Invoke(AchievementRewardsRewardVerification);
                // The cloud decides whether the balance covers this tier. A false answer ends the
                // purchase before any points are deducted.
                if (!await WelrazoCloudLoopsApiManager.GetPriceTierEligibility(priceTier).ConfigureAwait(false))
                {
                    return new LoopDownloaderResult(false, AchievementRewardsNotEnoughPointsHeader, PurchaseLoopDialogNotEnoughCp);
                }

                // 3. Get points amount needed for this price tier
                var priceTiers = await WelrazoLoopsApiManager.GetPriceTiersInfoAsync().ConfigureAwait(false);
                // A null list, or one with no entry for this tier, leaves no price to charge, so
                // the purchase fails here.
                if (priceTiers == null || !priceTiers.Any(pti => pti.PriceTier.Equals(priceTier)))
                {
                    return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
                }
                // First cannot throw here because the Any check above guarantees a match. For
                // example, a tier 2 entry with a price of 150 gives welrazoPointsPrice = 150.
                int welrazoPointsPrice = (priceTiers.First(pti => pti.PriceTier.Equals(priceTier)).WelrazoPointsPrice);

                // 4. Register Welrazo Points spending to the Cloud account
                progressMessagesCallback?.Invoke(PurchaseLoopDialogRegisteringPurchase);
                // The spend is sent as a negative pending amount through the same upload call.
                // Continuing the example, it uploads -150.
                if (!await WelrazoCloudManager.UploadPendingSynchronizationWelrazoPoints(-welrazoPointsPrice).ConfigureAwait(false))
                {
                    return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
                }

                // 5. Verify points spending has registered successfully, allow resulting points and record purchase if so
                var downloadedPointsResult = await WelrazoCloudManager.DownloadWelrazoPoints().ConfigureAwait(false);
                // Downloads the balance again to confirm the spend was registered. A null result
                // is treated as a failed purchase.
                if (downloadedPointsResult == null)
                {
                    return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
                }
                // Replaces the local cloud-synchronized balance with the value the cloud returned.
                WelrazoPointsManager.UpdateCloudSynchronizedWelrazoPoints(downloadedPointsResult.CloudUserWelrazoPoints);

                // 6. Log the Loop as purchased to the local database
                await InsertPracticeLoopPurchaseAsync(purchasingLoopId, LoopOwnershipStatus.Owned).ConfigureAwait(false);

                // Fire-and-forget points purchasing event
                _ = Task.Run(() => PostLoopInteractionEvent(WelrazoPointsPurchase, purchasingLoopId, priceTier, null, welrazoPointsPrice, WelrazoPointsCurrencySymbol));

                // Loop purchased successfully
                return new LoopDownloaderResult(true);
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                // Any exception in the steps above gives the generic purchase-failed message.
                return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
            }
        }

        /// <summary>
        /// Initiates a store purchase for purchasing contents of a Welrazo Loop with the specified id.
        /// </summary>
        /// <param name="purchasingLoopId">Unique ID of the Welrazo Loop that is being purchased.</param>
        /// <param name="priceTier">Tier Price of the Welrazo Loop</param>
        /// <param name="adFreeTimeBonusSeconds">Free ad time bonus in seconds for this purchase.</param>
        /// <param name="productId">Store product ID for this purchase.</param>
        /// <param name="progressMessagesCallback">Callback to invoke when there are progress status messages to be shown.</param>
        /// <returns>Awaitable task returning the purchase result.</returns>
        public async Task<LoopDownloaderResult> PurchaseContentWithMoneyAsync(Guid purchasingLoopId, byte priceTier, int adFreeTimeBonusSeconds, string productId, Action<string> progressMessagesCallback)
        {
            // Outcomes follow the billing status. Only a consumed purchase returns true. A pending
            // one is stored locally with its token and bonus but returns false with a warning.
            try
            {
                // Shown while the store purchase flow is in progress. It is replaced by the wait
                // message once the store call returns.
                progressMessagesCallback?.Invoke(ProcessingPurchase);
                // The product is bought as a consumable, and productId must match a product the
                // billing service knows.
                var purchaseResult = await BillingService.PurchaseConsumableProductAsync(productId).ConfigureAwait(false);
                progressMessagesCallback?.Invoke(PleaseWait);

                // Each outcome below returns a result. The default branch catches any status not
                // listed.
                switch (purchaseResult.PurchaseStatus)
                {
                    // Both service states return the same failure message.
                    case PurchaseStatus.ServicesDisconnected:
                    case PurchaseStatus.ServicesUnavailable:
                        return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
                    // A cancellation returns the same error as a service failure.
                    case PurchaseStatus.UserCanceled:
                        return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
                    // The purchase token and the ad-free bonus are kept with the
                    // TransactionPending status so they are available when the cloud validates the
                    // purchase later.
                    case PurchaseStatus.Pending:
                        // Record the pending purchase as a pending Welrazo Loop, to be validated later by the Welrazo Cloud
                        await InsertPracticeLoopPurchaseAsync(purchasingLoopId, LoopOwnershipStatus.TransactionPending, purchaseResult.PurchaseToken, adFreeTimeBonusSeconds).ConfigureAwait(false);
                        // A pending purchase is reported with zero value and no currency.
                        // PostLoopInteractionEvent still logs it as a completed in-app purchase
                        // for analytics.
                        _ = Task.Run(() => PostLoopInteractionEvent(RealMoneyPendingPurchase, purchasingLoopId, priceTier, productId, 0M, null));
                        // Returns false with a warning title, because the loop is not owned yet
                        // and must not be downloaded.
                        return new LoopDownloaderResult(false, Warning, PurchasePendingContent);
                    // Both consumed states record the loop as Owned with the store token but no
                    // ad-free bonus. The Owned status also sends the ownership grant to the cloud.
                    case PurchaseStatus.ConsumedForThis:
                    case PurchaseStatus.Consumed:
                        // Record the purchase as an owned Welrazo Loop, to be validated later by the Welrazo Cloud
                        await InsertPracticeLoopPurchaseAsync(purchasingLoopId, LoopOwnershipStatus.Owned, purchaseResult.PurchaseToken).ConfigureAwait(false);
                        // Fetches the product's store price in the background so the success event
                        // carries a real value and currency. The purchase result below does not
                        // wait for it.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                IEnumerable<Shared.Billing.Abstractions.InAppBillingProduct> productDetails = await BillingService.GetInAppBillingPurchaseProductsAsync(new[] { productId });
                                Shared.Billing.Abstractions.InAppBillingProduct details = productDetails?.FirstOrDefault();
                                // If the product lookup returns nothing, the event falls back to a
                                // value of 0 and the currency code "-1".
                                await PostLoopInteractionEvent(RealMoneySuccessfulPurchase, purchasingLoopId, priceTier, productId, details?.FirstOfferPrice ?? 0M, details?.FirstOfferCurrencyCode ?? "-1");
                            }
                            catch (Exception)
                            {
                                // A failed price lookup still posts the success event, with the
                                // same fallback value and currency.
                                await PostLoopInteractionEvent(RealMoneySuccessfulPurchase, purchasingLoopId, priceTier, productId, 0M, "-1");
                            }
                        });
                        // True tells the caller the loop is owned and its contents can now be
                        // downloaded.
                        return new LoopDownloaderResult(true);
                    default:
                        // Any other billing status is reported as a failed purchase.
                        return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
                }
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                // An exception from the billing call or the local insert returns the generic
                // failure message.
                return new LoopDownloaderResult(false, Error, PurchaseFailedContent);
            }
        }

        /// <param name="purchasingLoopId">Unique ID of the Welrazo Loop that is being purchased.</param>
        /// <param name="priceTier">Tier Price of the Welrazo Loop</param>
        /// <param name="progressMessagesCallback">Callback to invoke when there are progress status messages to be shown.</param>
        /// <returns>Awaitable task returning the purchase result.</returns>
        public async Task<LoopDownloaderResult> PurchaseContentForFreeAsync(Guid purchasingLoopId, byte priceTier, Action<string> progressMessagesCallback)
        {
            // Records a no-cost acquisition. The license and the tier together decide whether the
            // loop counts as fully owned or as a demo.
            try
            {
                // The same registering message is used by the points purchase.
                progressMessagesCallback?.Invoke(PurchaseLoopDialogRegisteringPurchase);
                // Owned requires both the AllLoopsAvailable feature and a tier above zero. For
                // example, tier 0 with the feature gives Demo, tier 3 with the feature gives
                // Owned, and tier 3 without it gives Demo.
                LoopOwnershipStatus loopOwnershipStatus = LicenseManager.GetCurrentLicenseLimits(false).HasFeature(ProductFeatures.AllLoopsAvailable) && priceTier > 0 ? LoopOwnershipStatus.Owned : LoopOwnershipStatus.Demo;
                // A Demo status is stored only locally. An Owned status also posts the ownership
                // grant to the cloud inside the insert method.
                await InsertPracticeLoopPurchaseAsync(purchasingLoopId, loopOwnershipStatus).ConfigureAwait(false);

                // The free download event carries no product, value or currency.
                _ = Task.Run(() => PostLoopInteractionEvent(FreeDownload, purchasingLoopId, priceTier, null, 0M, null));
                // Loop acquired successfully
                return new LoopDownloaderResult(true);
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                // Failures here come from the license check, the database or the cloud grant, and
                // are all reported with the connection message.
                return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
            }
        }

        /// <summary>
        /// Downloads and prepares contents for a purchased Welrazo Loop with the specified id.
        /// </summary>
        /// <param name="purchasedLoopId">Unique ID of the Welrazo Loop that has been purchased.</param>
        /// <param name="selectedPlaylistId">Unique identifier of the target playlist for export.</param>
        /// <param name="progressMessagesCallback">Callback to invoke when there are progress status messages to be shown.</param>
        /// <returns>Awaitable task returning the download result.</returns>
        public async Task<LoopDownloaderResult> DownloadWelrazoLoopContentsAsync(Guid purchasedLoopId, int selectedPlaylistId, Action<string> progressMessagesCallback)
        {
            // The order is details, then binary info, then the playlist entry, then the binary
            // download. Each lookup that comes back null or empty stops the method before anything
            // is written.
            try
            {
                // The percentage suffix is added later by DownloadBinaryDataAsync once bytes
                // arrive.
                progressMessagesCallback?.Invoke(PurchaseLoopDialogDownloadingContent + "...");

                // We retrieve purchased loop details
                LoopDetails purchasedLoopDetails = await WelrazoLoopsApiManager.GetLoopDetailsAsync(purchasedLoopId).ConfigureAwait(false);
                // A loop needs at least one binary id. An empty list is treated like a failed
                // request.
                if (purchasedLoopDetails == null || !purchasedLoopDetails.BinaryFileIds.Any())
                {
                    return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
                }
                // Only the first binary id is used, even if the loop lists more.
                Guid binaryFileId = purchasedLoopDetails.BinaryFileIds[0];

                // And their associated binary file
                if (binaryFileId == Guid.Empty)
                {
                    // An empty first id cannot be fetched, so it is reported as a failed download.
                    return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
                }
                // The size from the binary info is what the downloader uses for the expected
                // length and the progress total.
                BinaryInfo binaryInfo = await WelrazoLoopsApiManager.GetBinaryInfoAsync(binaryFileId).ConfigureAwait(false);
                if (binaryInfo == null)
                {
                    return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
                }

                // Data structure loop preparation
                CreateDataStructuresForLoop(purchasedLoopId, binaryFileId, purchasedLoopDetails, selectedPlaylistId);

                // The playlist entry and the file have to agree: both use the path
                // AudioTracks/<binaryFileId>.loop.
                return await DownloadBinaryDataAsync(binaryFileId, binaryInfo.SizeInBytes, progressMessagesCallback).ConfigureAwait(false);
            }
            catch (IOException ex)
            {
                // This catch must stay above the general one, because C# does not allow a catch
                // for a derived type after a catch for its base. File errors are reported as a
                // disk-space problem.
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                return new LoopDownloaderResult(false, Error, PleaseCheckYourDiskSpace);
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                // All other exceptions, network ones included, get the connection message.
                return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
            }
        }

        /// <summary>
        /// Downloads and prepares binary (audio content) for a purchased Welrazo Loop with the specified id.
        /// </summary>
        /// <param name="binaryFileId">Unique identifier of the binary file to be downloaded.</param>
        /// <param name="progressMessagesCallback">Callback to invoke when there are progress status messages to be shown.</param>
        /// <returns>Awaitable task returning the download result.</returns>
        public async Task<LoopDownloaderResult> DownloadWelrazoLoopBinaryAsync(Guid binaryFileId, Action<string> progressMessagesCallback)
        {
            // Downloads only the audio for a loop that already has its playlist entry. No metadata
            // is fetched and no database row is written.
            try
            {
                // Empty binary file is valid for DEMO purchases
                if (binaryFileId == Guid.Empty)
                {
                    // An empty id means there is nothing to download, as with demo purchases. It
                    // returns false without a title or message.
                    return new LoopDownloaderResult(false);
                }
                progressMessagesCallback?.Invoke(PurchaseLoopDialogDownloadingContent + "...");

                // Retrieve associated binary file info
                BinaryInfo binaryInfo = await WelrazoLoopsApiManager.GetBinaryInfoAsync(binaryFileId).ConfigureAwait(false);
                if (binaryInfo == null)
                {
                    // Without binary info the expected size is unknown, so the download does not
                    // start.
                    return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
                }

                // Shares the download, convert and cleanup path with
                // DownloadWelrazoLoopContentsAsync.
                return await DownloadBinaryDataAsync(binaryFileId, binaryInfo.SizeInBytes, progressMessagesCallback).ConfigureAwait(false);
            }
            catch (IOException ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                // File-system failures during the temp write or the conversion end up here.
                return new LoopDownloaderResult(false, Error, PleaseCheckYourDiskSpace);
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
            }
        }

        /// <summary>
        /// Builds a metronome entry from the loop details and appends it to the chosen playlist. It
        /// then raises the playlist's track count so the next entry goes after it.
        /// </summary>
        private void CreateDataStructuresForLoop(Guid loopId, Guid binaryFileId, LoopDetails loopDetails, int playlistId)
        {
            // Playlist database retrieval
            PlaylistModel targetPlaylist = StaticValues.Database.SelectPlaylist(playlistId);

            // Conversion to metronome model
            MetronomeModel metronomeLoopToBeImported = FlatMapper.Map<LoopDetails, MetronomeModel>(loopDetails);

            // Add new metronome loop to import to the target playlist
            string encryptedLoopId = Convert.ToBase64String(AesManager.Encrypt(loopId.ToString()));
            // Links the entry to the target playlist by id.
            metronomeLoopToBeImported.PlaylistId = playlistId;
            // The loop id is stored only in AES-encrypted form, encoded as Base64 text.
            metronomeLoopToBeImported.EncryptedLoopId = encryptedLoopId;
            // A relative path that matches the file DownloadBinaryDataAsync creates in the
            // AudioTracks directory.
            metronomeLoopToBeImported.AudioTrackFullPath = Path.Combine("AudioTracks", string.Format("{0}.loop", binaryFileId));
            // The current count is used as a zero-based position. For example, a playlist holding
            // 4 tracks gives the new entry position 4 and then a count of 5.
            metronomeLoopToBeImported.PositionOnPlaylist = targetPlaylist.TrackCount;
            // The insert must happen before the count is raised, otherwise the position read above
            // would be off by one.
            StaticValues.Database.InsertMetronomeToPlaylist(metronomeLoopToBeImported, targetPlaylist);

            // Update target playlist Track Count
            targetPlaylist.TrackCount += 1;
            // Saves the increased track count back to the playlist row.
            StaticValues.Database.UpdatePlaylist(targetPlaylist);
        }

        /// <summary>
        /// Downloads into a temp file named &lt;binaryFileId&gt;.tmp, rewinds it, then converts it
        /// into AudioTracks/&lt;binaryFileId&gt;.loop. Progress is reported as whole percentages.
        /// </summary>
        private async Task<LoopDownloaderResult> DownloadBinaryDataAsync(Guid binaryFileId, long sizeInBytes, Action<string> progressMessagesCallback)
        {
            // The using block disposes the temp stream on every exit, including the early failure
            // return.
            using (var mp3DownloadTempFileStream = await LocalFileManager.CreateTempFileForWritingAsync(string.Format("{0}.tmp", binaryFileId)).ConfigureAwait(false))
            {
                // A false result from the download means the transfer did not complete. No target
                // file has been created at that point.
                if (!await WelrazoLoopsApiManager.DownloadLoopBinaryFileAsync(mp3DownloadTempFileStream, binaryFileId, sizeInBytes, progress =>
                {
                    // Integer arithmetic truncates the percentage. For example, 512000 of 2048000
                    // bytes gives 51200000 / 2048000 = 25%.
                    progressMessagesCallback?.Invoke($"{PurchaseLoopDialogDownloadingContent}...\n{progress.DownloadedBytes * 100 / progress.TotalBytes}%");
                }).ConfigureAwait(false))
                {
                    return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
                }

                // Writing leaves the stream at its end. Rewinding makes the converter read the
                // whole download from the first byte.
                mp3DownloadTempFileStream.Seek(0, SeekOrigin.Begin);

                // Ensures the target directory exists before the target file is created in it.
                await LocalFileManager.CreateDirectoryIfNotExistsAsync("AudioTracks").ConfigureAwait(false);
                // The target stream is disposed before the temp files are deleted, so the
                // converted file is closed by then.
                using (var loopContentsTargetFileStream = await LocalFileManager.CreateFileForWritingAsync("AudioTracks", string.Format("{0}.loop", binaryFileId)).ConfigureAwait(false))
                {
                    progressMessagesCallback?.Invoke(PurchaseLoopDialogPreparingContent);

                    // The converter reads the temp download and writes the prepared audio. Its
                    // progress uses the same truncating percentage formula as the download.
                    await Mp3AudioConverter.ConvertAsync(mp3DownloadTempFileStream, loopContentsTargetFileStream, progress =>
                    {
                        progressMessagesCallback?.Invoke($"{PurchaseLoopDialogPreparingContent}\n{progress.ProcessedBytes * 100 / progress.TotalBytes}%");
                    }).ConfigureAwait(false);
                }

                // Clears the temp files once conversion has finished. An exception from the
                // converter skips this step.
                await LocalFileManager.DeleteTempFilesAsync().ConfigureAwait(false);
            }

            // Reached only after both the download and the conversion have finished.
            return new LoopDownloaderResult(true);
        }

        /// <summary>
        /// Upserts the local purchase row first. Only an Owned status then reports the ownership to
        /// the cloud, so Demo and pending rows stay local.
        /// </summary>
        private async Task<LoopDownloaderResult> InsertPracticeLoopPurchaseAsync(Guid purchasingLoopId, LoopOwnershipStatus loopOwnershipStatus, string storePurchaseToken = null, int adFreeTimeBonusSeconds = 0)
        {
            try
            {
                // Record the purchase to a local SQLite database
                await PracticeLoopsPurchasesRepository.InsertOrUpdatePracticeLoopsPurchaseAsync(new PracticeLoopsPurchase
                {
                    LoopId = purchasingLoopId,
                    LoopOwnershipStatus = loopOwnershipStatus,
                    PendingStorePurchaseToken = storePurchaseToken,
                    PendingAdFreeTimeBonusSeconds = adFreeTimeBonusSeconds
                }).ConfigureAwait(false);

                // Demo and TransactionPending rows need no cloud grant and succeed once they are
                // stored.
                if (loopOwnershipStatus != LoopOwnershipStatus.Owned)
                {
                    return new LoopDownloaderResult(true);
                }

                // The cloud grant is posted only after the local row exists. A refused grant
                // returns false but leaves the row in place.
                if (!await WelrazoCloudLoopsApiManager.PostLoopOwnershipGrantedAsync(purchasingLoopId).ConfigureAwait(false))
                {
                    return new LoopDownloaderResult(false);
                }

                return new LoopDownloaderResult(true);
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as a result, so purchase callers that ignore
                // the result continue.
                await ex.LogException("WelrazoLoopsDownloaderService").ConfigureAwait(false);
                return new LoopDownloaderResult(false, Error, PleaseCheckYourInternetConnection);
            }
        }

        /// <summary>
        /// Runs inside the purchase methods' Task.Run calls. It returns the post task, and no
        /// caller observes its completion or failure.
        /// </summary>
        private Task PostLoopInteractionEvent(LoopInteractionType interactionType, Guid loopId, byte priceTier, string productId, decimal purchaseValue, string purchaseCurrency)
        {
            // Only real-money outcomes go to the in-app purchase analytics, including pending ones
            // with zero value.
            if (interactionType == RealMoneySuccessfulPurchase || interactionType == RealMoneyPendingPurchase)
            {
                AnalyticsEventLogger.LogInAppPurchaseCompleted(productId, purchaseCurrency, purchaseValue);
            }

            // The event carries the API client id from the ads settings together with the loop,
            // tier and purchase fields. These fields are null or zero for free and points events
            // where they do not apply.
            LoopInteractionEvent requestEvent = new LoopInteractionEvent
            {
                ApiClientId = RestAdsSettingsProvider.ApiClientId,
                InteractionType = interactionType,
                LoopId = loopId,
                PriceTier = priceTier,
                ProductId = productId,
                PurchaseValue = purchaseValue,
                PurchaseCurrency = purchaseCurrency
            };

            // Returned without awaiting, so the background task finishes when the post does.
            return WelrazoLoopsApiManager.PostLoopInteractionEventAsync(requestEvent);
        }

        /// <summary>
        /// Shows Yes and No buttons plus a sign-in action button. The sign-in action opens the
        /// browser login for this loop.
        /// </summary>
        private Task<bool> ShowNoWelrazoCloudAccountDialog(Guid purchasingLoopId)
        {
            var confirmationDialog = DependencyResolver.GetMessageDialog();
            confirmationDialog.Title = Warning;
            confirmationDialog.Content = PurchaseLoopDialogCloudNotLoggedWarning;
            confirmationDialog.CustomOkButtonText = Yes;
            confirmationDialog.CancelButtonText = No;
            confirmationDialog.HasOkCancel = true;
            confirmationDialog.AddCustomActionButton(WelrazoCloudSignIn, () =>
            {
                OpenBrowserForWelrazoCloudLogin(purchasingLoopId);
            });
            // Returns the dialog's answer. PrevalidateMoneyPurchaseAsync continues only when it is
            // true.
            return confirmationDialog.ShowAsync();
        }

        private void OpenBrowserForWelrazoCloudLogin(Guid openedLoopId)
        {
            // Records that the sign-in was started from the loops flow.
            StaticValues.Settings.RecentWelrazoCloudLogInOrigin = RecentWelrazoCloudLogInOrigin.Loops;

            // An empty id leaves the previously stored loop id in settings unchanged.
            if (openedLoopId != Guid.Empty)
            {
                StaticValues.Settings.RecentWelrazoLoopsCloudLogInLoopId = openedLoopId;
            }

            // Opens the cloud sign-in page in the system browser, after the settings above have
            // been saved.
            GenericTasksLauncher.OpenWebUri("https://cloud.example");
        }
    }
}
