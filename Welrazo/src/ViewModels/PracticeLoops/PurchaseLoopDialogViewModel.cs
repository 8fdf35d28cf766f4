/*
 * Backs a dialog that offers one practice loop. It fills its bindable properties from a selected
 * browser header and picks the price, the stamp and the info text to show. It can play a short
 * audio and metronome preview, and it lets the user get the loop for money, for points or for
 * free, then downloads it into a chosen playlist. SetupDialogAsync must run before any command,
 * because it creates the cancellation source and stores the loop id, price tier and bonus seconds
 * that later steps read. Each purchase command stops the preview, validates, asks for a playlist,
 * confirms, and then hands the purchase and download to a progress dialog running a background
 * task. That task raises OnLoopPurchased and can send a request to open the playlist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Analytics.Engine;
using Welrazo.AnimatedDialogs.StateManager;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.Repositories;
using Welrazo.PracticeLoops.RestClient;
using Welrazo.PracticeLoops.Services;
using Welrazo.RestAds.Providers;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.NativeDialogs.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeLoops
{
    public class PurchaseLoopDialogViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Injected directly rather than lazily. It serves loop details, binary info, the preview
        /// download and interaction events.
        /// </summary>
        private readonly IWelrazoLoopsApiManager _welrazoLoopsApiManager;
        /// <summary>
        /// Opens the shared playlist selector and returns its integer result to the purchase flows.
        /// </summary>
        private readonly IAnimatedDialogStateManager _playlistSelectorDialogStateManager;
        private readonly IToastDisplayer _toastDisplayer;

        /// <summary>
        /// The same selector view model is refreshed and retitled before each opening, so it
        /// carries no state from an earlier purchase.
        /// </summary>
        private readonly PlaylistSelectorDialogViewModel _playlistSelectorDialogViewModel;

        /// <summary>
        /// These services are resolved through DependencyResolver on first use only. Lazy runs each
        /// factory once, so the player's event handlers are attached exactly once per view model.
        /// </summary>
        private readonly Lazy<IAudioTrackMetronomePlayer> _audioTrackMetronomePlayer;
        private readonly Lazy<IAudioTrackMetronomeShaper> _audioTrackMetronomeShaper;
        private readonly Lazy<IWelrazoPointsManager> _welrazoPointsManager;
        private readonly Lazy<IPracticeLoopsPurchasesRepository> _practiceLoopsPurchasesRepository;
        private readonly Lazy<ILoopDownloaderService> _loopDownloaderService;
        private readonly Lazy<IRestAdsSettingsProvider> _restAdsSettingsProvider;
        private readonly Lazy<IGenericTasksLauncher> _genericTasksLauncher;
        private readonly Lazy<IAnalyticsEventLogger> _analyticsEventLogger;

        /// <summary>
        /// Backing fields for the descriptive properties. SetupDialogAsync fills them again each
        /// time the dialog opens.
        /// </summary>
        private string _name;
        private string _description;
        private TimeSpan _calculatedLength;
        private int _firstSequenceTempo;
        private string _tagNames;
        private string _localizedPriceWithDiscount;
        private string _loopVendorDisplayName;
        private int _welrazoPointsPrice;
        private int _adFreeTimeBonusMinutes;

        /// <summary>
        /// The info text, the bonus line and the free stamp. SetupPurchaseInfoContent sets them,
        /// and they are set again after a successful acquisition.
        /// </summary>
        private string _purchaseInfoText;
        private bool _isPurchaseInfoTextVisible;
        private bool _isBonusInfoTextVisible;
        private bool _isFreeOfCharge;
        private bool _isPreviewLoading;
        private bool _isPurchaseTransactionInProgress;

        /// <summary>
        /// The preview button shows one of the two cached icons: play while idle, stop while the
        /// preview plays.
        /// </summary>
        private ImageSource _previewButtonImage;
        private FileImageSource _playImage;
        private FileImageSource _stopImage;

        /// <summary>
        /// Replaced on every SetupDialogAsync and cancelled on close. Its token limits the details
        /// fetch and the preview download.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// The identity and price tier of the loop currently shown. Purchase, download and
        /// interaction calls read these rather than their own arguments.
        /// </summary>
        private Guid _openedLoopId;
        private string _openedLoopShareId;
        private byte _openedLoopPriceTier;
        /// <summary>
        /// Filled from the price tier table in SetupPurchaseInfoContent, using the tier after the
        /// discount shift. Only the money purchase reads it.
        /// </summary>
        private string _openedLoopStoreProductId;

        /// <summary>
        /// Kept in seconds for the bonus grant. The displayed minutes are derived from it by
        /// integer division.
        /// </summary>
        private int _openedLoopAdFreeTimeBonusSeconds;

        /// <summary>
        /// Kept so that the purchase flow can withhold the offline-time bonus from discounted money
        /// purchases.
        /// </summary>
        private bool _isDiscountApplied;
        private bool _areAllLoopsAvailable;

        /// <summary>
        /// Details cached across preview presses. PreviewLoop fetches them again when their Id
        /// differs from the opened loop id.
        /// </summary>
        private LoopDetails _openedLoopDetails;

        /// <summary>
        /// The binary currently loaded into the player. The default value means nothing is loaded
        /// and forces a fresh download on the next preview.
        /// </summary>
        private Guid _previewLoopFileId;
        /// <summary>
        /// The number of bars a preview plays before it fades out. It is 8 until the loop details
        /// supply a value.
        /// </summary>
        private int _previewLoopMetronomeBarsCount;

        /// <summary>
        /// Holds the downloaded preview audio. Cleanup uses a non-null value as the sign that a
        /// preview was ever loaded.
        /// </summary>
        private MemoryStream _previewMemoryStream;
        #endregion

        #region PrivateProperties
        /// <summary>
        /// Reading any of these creates the service on first access. Even checking IsPlaying
        /// creates the player and subscribes its events.
        /// </summary>
        private IAudioTrackMetronomePlayer AudioTrackMetronomePlayer => _audioTrackMetronomePlayer.Value;
        private IAudioTrackMetronomeShaper AudioTrackMetronomeShaper => _audioTrackMetronomeShaper.Value;
        private IWelrazoPointsManager WelrazoPointsManager => _welrazoPointsManager.Value;
        private IPracticeLoopsPurchasesRepository PracticeLoopsPurchasesRepository => _practiceLoopsPurchasesRepository.Value;
        private ILoopDownloaderService LoopDownloaderService => _loopDownloaderService.Value;
        private IRestAdsSettingsProvider RestAdsSettingsProvider => _restAdsSettingsProvider.Value;
        private IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;
        private IAnalyticsEventLogger AnalyticsEventLogger => _analyticsEventLogger.Value;
        #endregion

        #region Properties
        /// <summary>
        /// Each setter raises change notification on every assignment, with no equality check, so
        /// assigning the same value still notifies the view.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan CalculatedLength
        {
            get { return _calculatedLength; }
            set
            {
                _calculatedLength = value;
                OnPropertyChanged();
            }
        }

        public int FirstSequenceTempo
        {
            get { return _firstSequenceTempo; }
            set
            {
                _firstSequenceTempo = value;
                OnPropertyChanged();
            }
        }

        public string TagNames
        {
            get { return _tagNames; }
            set
            {
                _tagNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also notifies PurchaseForMoneyDisplayText, which is built from this price and has no
        /// backing field.
        /// </summary>
        public string LocalizedPriceWithDiscount
        {
            get { return _localizedPriceWithDiscount; }
            set
            {
                _localizedPriceWithDiscount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(PurchaseForMoneyDisplayText));
            }
        }

        public string LoopVendorDisplayName
        {
            get { return _loopVendorDisplayName; }
            set
            {
                _loopVendorDisplayName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also notifies PurchaseForWelrazoPointsDisplayText, which embeds this number.
        /// </summary>
        public int WelrazoPointsPrice
        {
            get { return _welrazoPointsPrice; }
            set
            {
                _welrazoPointsPrice = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(PurchaseForWelrazoPointsDisplayText));
            }
        }

        /// <summary>
        /// Whole minutes derived from the header's seconds. For example, 150 seconds shows as 2.
        /// </summary>
        public int AdFreeTimeBonusMinutes
        {
            get { return _adFreeTimeBonusMinutes; }
            set
            {
                _adFreeTimeBonusMinutes = value;
                OnPropertyChanged();
            }
        }

        public string PurchaseInfoText
        {
            get { return _purchaseInfoText; }
            set
            {
                _purchaseInfoText = value;
                OnPropertyChanged();
            }
        }

        public bool IsPurchaseInfoTextVisible
        {
            get { return _isPurchaseInfoTextVisible; }
            set
            {
                _isPurchaseInfoTextVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsBonusInfoTextVisible
        {
            get { return _isBonusInfoTextVisible; }
            set
            {
                _isBonusInfoTextVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True either when the loop is already owned or when the effective price tier works out to
        /// zero or less.
        /// </summary>
        public bool IsFreeOfCharge
        {
            get { return _isFreeOfCharge; }
            set
            {
                _isFreeOfCharge = value;
                OnPropertyChanged();
            }
        }

        public bool IsPreviewLoading
        {
            get { return _isPreviewLoading; }
            set
            {
                _isPreviewLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set at the start of each purchase command and cleared in its finally block, which runs
        /// once the progress dialog's ShowAsync completes or any early return is taken.
        /// </summary>
        public bool IsPurchaseTransactionInProgress
        {
            get { return _isPurchaseTransactionInProgress; }
            set
            {
                _isPurchaseTransactionInProgress = value;
                OnPropertyChanged();
            }
        }

        public ImageSource PreviewButtonImage
        {
            get { return _previewButtonImage; }
            set
            {
                _previewButtonImage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read from the localized prefix and the current price. It updates only
        /// because the price setter raises its change.
        /// </summary>
        public string PurchaseForMoneyDisplayText => AppResources.PurchaseLoopDialogPurchaseFor + " " + LocalizedPriceWithDiscount;
        /// <summary>
        /// For example, a price of 50 gives the prefix followed by " 50 CP".
        /// </summary>
        public string PurchaseForWelrazoPointsDisplayText => AppResources.PurchaseLoopDialogPurchaseFor + $" {WelrazoPointsPrice} " + "CP";

        /// <summary>
        /// Each command is assigned once in InitializeCommands and wraps one private handler.
        /// </summary>
        public ICommand PreviewLoopCommand { get; set; }
        public ICommand ShareLoopCommand { get; set; }
        public ICommand PurchaseForMoneyCommand { get; set; }
        public ICommand PurchaseForWelrazoPointsCommand { get; set; }
        public ICommand DownloadForFreeCommand { get; set; }
        public ICommand PrivacyPolicyHyperlinkTappedCommand { get; set; }
        public ICommand TermsOfUseHyperlinkTappedCommand { get; set; }
        #endregion

        /// <summary>
        /// Carries the loop id. Paid flows raise it after a successful purchase; the free flow
        /// raises it before its purchase call. Either way it is raised from the background task.
        /// </summary>
        public event EventHandler<Guid> OnLoopPurchased;

        /// <summary>
        /// Only the API manager, the dialog state manager, the toast displayer and the selector
        /// view model are injected. Every other service is resolved lazily on first use.
        /// </summary>
        public PurchaseLoopDialogViewModel(
            IWelrazoLoopsApiManager welrazoLoopsApiManager,
            IAnimatedDialogStateManager playlistSelectorDialogStateManager,
            IToastDisplayer toastDisplayer,
            PlaylistSelectorDialogViewModel playlistSelectorDialogViewModel)
        {
            _welrazoLoopsApiManager = welrazoLoopsApiManager;
            _playlistSelectorDialogStateManager = playlistSelectorDialogStateManager;
            _toastDisplayer = toastDisplayer;

            _playlistSelectorDialogViewModel = playlistSelectorDialogViewModel;

            // The player factory also subscribes to bar-looped and track-ended events. That wiring
            // drives the preview fade-out and resets the button icon.
            _audioTrackMetronomePlayer = new Lazy<IAudioTrackMetronomePlayer>(() =>
            {
                var player = DependencyResolver.LocalGetAudioTrackMetronomePlayer();
                player.OnBarLooped += AudioTrackMetronomePlayer_OnBarLooped;
                player.OnCurrentTrackEnded += AudioTrackMetronomePlayer_OnCurrentTrackEnded;
                return player;
            });
            _audioTrackMetronomeShaper = new Lazy<IAudioTrackMetronomeShaper>(() => DependencyResolver.LocalGetAudioTrackMetronomeShaper());
            _welrazoPointsManager = new Lazy<IWelrazoPointsManager>(() => DependencyResolver.LocalGetWelrazoPointsManager());
            _practiceLoopsPurchasesRepository = new Lazy<IPracticeLoopsPurchasesRepository>(() => DependencyResolver.LocalGetPracticeLoopsPurchasesRepository());
            _loopDownloaderService = new Lazy<ILoopDownloaderService>(() => DependencyResolver.LocalGetLoopDownloaderService());
            _restAdsSettingsProvider = new Lazy<IRestAdsSettingsProvider>(() => DependencyResolver.LocalGetRestAdsSettingsProvider());
            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(() => DependencyResolver.GetGenericTasksLauncher());
            _analyticsEventLogger = new Lazy<IAnalyticsEventLogger>(() => DependencyResolver.GetAnalyticsEventLogger());

            InitializeCommands();

            // Themed icon file names are resolved once, and both images are cached for reuse by
            // the preview toggle.
            _playImage = (FileImageSource)ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_play.png"));
            _stopImage = (FileImageSource)ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_stop.png"));

            // This default applies until a preview loads details that carry their own preview
            // length.
            _previewLoopMetronomeBarsCount = 8;

            // Assure default values
            _purchaseInfoText = null;
            _isPurchaseInfoTextVisible = false;
            _isFreeOfCharge = false;
            _isPreviewLoading = false;
            _isPurchaseTransactionInProgress = false;
            // The button starts on the play image, matching the fact that no preview is playing.
            _previewButtonImage = _playImage;
        }

        /// <summary>
        /// Reuses this view model for each opened loop. It swaps the cancellation source, copies
        /// the header values into fields and properties synchronously, and then returns the
        /// asynchronous ownership and pricing setup for the caller to await.
        /// </summary>
        public Task SetupDialogAsync(
            LoopsBrowserHeaderViewModel selectedHeader,
            IDictionary<byte, PriceTierInfoDetails> priceTierPricingDetails,
            bool isDiscountApplied,
            bool areAllLoopsAvailable)
        {
            // The previous source is disposed before it is replaced, so a cancellation from an
            // earlier dialog cannot affect this one.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            _openedLoopId = selectedHeader.LoopId;
            _openedLoopShareId = selectedHeader.ShareId;
            _openedLoopPriceTier = selectedHeader.PriceTier;
            _openedLoopAdFreeTimeBonusSeconds = selectedHeader.AdFreeTimeBonusSeconds;

            _isDiscountApplied = isDiscountApplied;
            _areAllLoopsAvailable = areAllLoopsAvailable;

            Name = selectedHeader.Name;
            Description = selectedHeader.Description;
            CalculatedLength = selectedHeader.CalculatedLength;
            FirstSequenceTempo = selectedHeader.FirstSequenceTempo;
            TagNames = selectedHeader.TagNames;
            LoopVendorDisplayName = selectedHeader.LoopVendorDisplayName;
            WelrazoPointsPrice = selectedHeader.WelrazoPointsPrice;
            // Integer division truncates the value. For example, 90 seconds gives 1 minute.
            AdFreeTimeBonusMinutes = selectedHeader.AdFreeTimeBonusSeconds / 60;

            // Only the icon is reset here; playback itself is not touched.
            PreviewButtonImage = _playImage;

            return SetupPurchaseInfoContent(
                selectedHeader.LoopId,
                selectedHeader.PriceTier,
                priceTierPricingDetails,
                isDiscountApplied,
                areAllLoopsAvailable);
        }

        /// <summary>
        /// Looks up the local purchase record first. An owned loop gets the already-purchased text
        /// and the free stamp, with no price lookup. Otherwise the discount and all-available flags
        /// shift the price tier, and the store product, displayed price, free stamp and bonus line
        /// all come from that shifted tier.
        /// </summary>
        private async Task SetupPurchaseInfoContent(
            Guid openedLoopId,
            byte priceTier,
            IDictionary<byte, PriceTierInfoDetails> priceTierPricingDetails,
            bool isDiscountApplied,
            bool areAllLoopsAvailable)
        {
            // The record can be null when the loop was never purchased. That case falls through to
            // pricing.
            var purchasedLoop = await PracticeLoopsPurchasesRepository.SelectPracticeLoopsPurchaseAsync(openedLoopId);

            // We already own it
            if (purchasedLoop != null
                && purchasedLoop.LoopOwnershipStatus == LoopOwnershipStatus.Owned)
            {
                PurchaseInfoText = AppResources.PurchaseLoopDialogContentAlreadyPurchased;
                IsPurchaseInfoTextVisible = true;
                IsBonusInfoTextVisible = false;
                IsFreeOfCharge = true;
                return;
            }

            // A discount takes precedence over the all-available flag. When neither is set, the
            // info text is left as it was but hidden.
            if (isDiscountApplied)
            {
                PurchaseInfoText = AppResources.PurchaseLoopDialogDiscountApplied;
            }
            else if (areAllLoopsAvailable)
            {
                PurchaseInfoText = AppResources.PurchaseLoopDialogAllAvailableApplied;
            }
            IsPurchaseInfoTextVisible = isDiscountApplied || areAllLoopsAvailable;

            // Discount special case modifiers - first we need to find out which is the correct price
            short priceTierToFetch = priceTier;
            if (isDiscountApplied)
            {
                priceTierToFetch--;
            }
            else if (areAllLoopsAvailable)
            {
                priceTierToFetch = 0;
            }
            // Negative tiers are clamped to index 0, so -1 reads the tier 0 entry.
            byte priceTierIndex = priceTierToFetch < 0 ? (byte)0 : (byte)priceTierToFetch;

            // We also need to display the correct tier price here!
            _openedLoopStoreProductId = priceTierPricingDetails[priceTierIndex].StoreProductId;
            LocalizedPriceWithDiscount = priceTierPricingDetails[priceTierIndex].LocalizedPrice;

            // For example, tier 1 with a discount becomes 0 and shows as free. An all-available
            // loop always resolves to 0 and is also free.
            IsFreeOfCharge = priceTierToFetch <= 0; // This is specific case, based on the values we also have to display the "Free of charge" special stamp here 
            // The bonus line appears only for a paid price reached without a discount, which
            // matches when the purchase flow grants the bonus.
            IsBonusInfoTextVisible = !IsFreeOfCharge && !isDiscountApplied;
        }

        private void InitializeCommands()
        {
            PreviewLoopCommand = new DelegateCommand(PreviewLoop);
            ShareLoopCommand = new DelegateCommand(ShareLoop);
            PurchaseForMoneyCommand = new DelegateCommand(PurchaseForMoney);
            PurchaseForWelrazoPointsCommand = new DelegateCommand(PurchaseForWelrazoPoints);
            DownloadForFreeCommand = new DelegateCommand(DownloadForFree);
            PrivacyPolicyHyperlinkTappedCommand = new DelegateCommand(PrivacyPolicyHyperlinkTapped);
            TermsOfUseHyperlinkTappedCommand = new DelegateCommand(TermsOfUseHyperlinkTapped);
        }

        /// <summary>
        /// Cancels pending preview work. The player is stopped only when a preview stream exists,
        /// so a dialog that never previewed does not create the player just to close.
        /// </summary>
        public void ExecuteCleanupOnDialogClose()
        {
            _cts?.Cancel();

            if (_previewMemoryStream == null) return;
            StopAudioTrackMetronomePlayerIfPlaying();
        }

        /// <summary>
        /// Starts a fade-out when the player reaches the preview bar limit. A limit of zero or less
        /// turns this off.
        /// </summary>
        private async void AudioTrackMetronomePlayer_OnBarLooped(object sender, EventArgs e)
        {
            if (_previewLoopMetronomeBarsCount <= 0) return;
            if (AudioTrackMetronomePlayer.CurrentMetronomeBar == _previewLoopMetronomeBarsCount)
            {
                await AudioTrackMetronomeShaper.StartFadeOut(AudioTrackMetronomePlayer, 1000);
            }
        }

        /// <summary>
        /// Puts the play icon back when the preview ends by itself rather than through the stop
        /// toggle.
        /// </summary>
        private void AudioTrackMetronomePlayer_OnCurrentTrackEnded(object sender, EventArgs e)
        {
            PreviewButtonImage = _playImage;
        }

        /// <summary>
        /// Copies the loop's offset and volumes, centers both balances, and turns off looping and
        /// count-in. It then gives the player a single sequence built from the loop's first
        /// metronome sequence, so that sequence must exist.
        /// </summary>
        private void ConfigureAudioTrackMetronomePlayer(LoopDetails selectedLoopDetails, Stream previewStream)
        {
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackFramesOffset = selectedLoopDetails.AudioTrackMetronomeSettings.AudioTrackFramesOffset;
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume = selectedLoopDetails.AudioTrackMetronomeSettings.AudioTrackVolume;
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume = selectedLoopDetails.AudioTrackMetronomeSettings.MetronomeVolume;
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackBalance = MetronomeSoundBalance.Center;
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeSoundBalance = MetronomeSoundBalance.Center;
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.IsLooped = false;
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.CountInBars = 0;

            var audioTrackMetronomeSequences = new List<MetronomeAudioTrack.Models.AudioTrackMetronomeSequence>();
            var sequenceForPlayer = new MetronomeAudioTrack.Models.AudioTrackMetronomeSequence(
                selectedLoopDetails.MetronomeConfiguration.MetronomeSequences[0].MeterNumerator,
                selectedLoopDetails.MetronomeConfiguration.MetronomeSequences[0].MeterDenominator,
                selectedLoopDetails.MetronomeConfiguration.MetronomeSequences[0].Tempo,
                selectedLoopDetails.MetronomeConfiguration.MetronomeSequences[0].BeatPattern,
                // Fake the preview length
                Math.Min(_previewLoopMetronomeBarsCount, selectedLoopDetails.MetronomeConfiguration.MetronomeSequences[0].LoopCount)
            );

            audioTrackMetronomeSequences.Add(sequenceForPlayer);

            // The old sequence list is cleared before it is replaced, so the player keeps no
            // sequences from a previous loop.
            AudioTrackMetronomePlayer.AudioTrackMetronomeSequences?.Clear(); // Need to assure cleanup on the audio player
            AudioTrackMetronomePlayer.AudioTrackMetronomeSequences = audioTrackMetronomeSequences;

            // With no stream, the sequences are set but playback is not initialized.
            if (previewStream == null) return;

            AudioTrackMetronomePlayer.CustomAudioTrackStream = previewStream;
            AudioTrackMetronomePlayer.InitializePlayback();
        }

        /// <summary>
        /// Sends an interaction event for the opened loop with no product, currency or value
        /// attached. Shares are also logged to analytics. The API task is returned for the caller
        /// to await or ignore.
        /// </summary>
        private Task PostOpenedLoopNonPurchaseInteractionEventAsync(LoopInteractionType loopInteractionType)
        {
            if (loopInteractionType == LoopInteractionType.LoopShare)
            {
                AnalyticsEventLogger.LogUserSharedContent("loop", nameof(PostOpenedLoopNonPurchaseInteractionEventAsync), _openedLoopId.ToString());
            }
            return _welrazoLoopsApiManager.PostLoopInteractionEventAsync(new LoopInteractionEvent
            {
                ApiClientId = RestAdsSettingsProvider.ApiClientId,
                InteractionType = loopInteractionType,
                LoopId = _openedLoopId,
                PriceTier = _openedLoopPriceTier,
                ProductId = null,
                PurchaseCurrency = null,
                PurchaseValue = 0M
            });
        }

        /// <summary>
        /// Works as a toggle: if a preview is playing, it stops it and returns. Otherwise it makes
        /// sure the details are current, downloads the first binary when it is not the one already
        /// loaded, configures the player and plays it with a fade-in. Any error clears the loaded
        /// file id, disposes the player and shows a toast.
        /// </summary>
        private async void PreviewLoop(object obj)
        {
            IsPreviewLoading = true;
            try
            {
                // Checking if playing
                if (StopAudioTrackMetronomePlayerIfPlaying()) return;

                // Assuring freshness of data - if something was already loaded, we want to refetch it if there is a mismatch
                if (_openedLoopDetails == null || _openedLoopDetails.Id != _openedLoopId)
                {
                    // The request uses the dialog's cancellation token, so closing the dialog
                    // cancels a pending fetch.
                    _openedLoopDetails = await _welrazoLoopsApiManager.GetLoopDetailsAsync(_openedLoopId, _cts.Token);
                }

                // A loop with no preview length falls back to 8 bars.
                _previewLoopMetronomeBarsCount = _openedLoopDetails.PreviewLength?.MetronomeBarsCount ?? 8;

                // Checking if preview was already downloaded - if so, switch audio
                if (_previewLoopFileId != _openedLoopDetails.BinaryFileIds[0])
                {
                    // Sanitizing before download
                    AudioTrackMetronomePlayer.Dispose(); // Uninit audio tracks

                    // Get metadata
                    _previewLoopFileId = _openedLoopDetails.BinaryFileIds[0];
                    _previewMemoryStream?.Dispose(); // Formatting stream memory
                    _previewMemoryStream = new MemoryStream();
                    long loopBinaryBytesCount;
                    BinaryInfo binaryFileInfo = await _welrazoLoopsApiManager.GetBinaryInfoAsync(_previewLoopFileId);
                    // The download size is the preview byte count when the loop defines one,
                    // otherwise the full file size. The binary info is fetched either way.
                    loopBinaryBytesCount = _openedLoopDetails.PreviewLength?.BinaryBytesCount ?? binaryFileInfo.SizeInBytes;

                    // The interaction event is posted without awaiting it, so the download starts
                    // right away.
                    PostOpenedLoopNonPurchaseInteractionEventAsync(LoopInteractionType.LoopPreview);

                    // Download preview
                    var binaryDownloaded = await _welrazoLoopsApiManager
                        .DownloadLoopBinaryFileAsync(_previewMemoryStream, _previewLoopFileId, loopBinaryBytesCount, cancellationToken: _cts.Token)
                        .ConfigureAwait(true);
                    // Clearing the file id after a failure or cancellation makes the next press
                    // download the preview again instead of replaying a partial stream.
                    if (!binaryDownloaded || _cts.Token.IsCancellationRequested)
                    {
                        _previewLoopFileId = default;
                        return;
                    }

                    // Load audio track + metronome
                    ConfigureAudioTrackMetronomePlayer(_openedLoopDetails, _previewMemoryStream);

                    // Play
                    await AudioTrackMetronomeShaper.PlayWithFadeIn(
                        AudioTrackMetronomePlayer,
                        1000,
                        _openedLoopDetails.AudioTrackMetronomeSettings.AudioTrackVolume,
                        _openedLoopDetails.AudioTrackMetronomeSettings.MetronomeVolume);
                    PreviewButtonImage = _stopImage;
                    return;
                }

                // The same preview is already loaded, so the configured player is replayed with a
                // fade-in.
                await AudioTrackMetronomeShaper.PlayWithFadeIn(
                    AudioTrackMetronomePlayer,
                    1000,
                    _openedLoopDetails.AudioTrackMetronomeSettings.AudioTrackVolume,
                    _openedLoopDetails.AudioTrackMetronomeSettings.MetronomeVolume);
                PreviewButtonImage = _stopImage;
            }
            catch (Exception e)
            {
                // Resetting the id here forces a fresh download on the next attempt.
                _previewLoopFileId = default;
                _toastDisplayer.ShowToast(AppResources.ErrorOpeningFile);
                AudioTrackMetronomePlayer.Dispose();
                await e.LogException("WelrazoLoopsBrowser").ConfigureAwait(false);
            }
            finally
            {
                IsPreviewLoading = false;
            }
        }

        /// <summary>
        /// Resets the bar counter so that the next preview fades out at the right bar, then stops
        /// the player. It returns whether the player was playing, which PreviewLoop uses to choose
        /// between stopping and starting.
        /// </summary>
        private bool StopAudioTrackMetronomePlayerIfPlaying()
        {
            if (AudioTrackMetronomePlayer.IsPlaying)
            {
                AudioTrackMetronomePlayer.CurrentMetronomeBar = 0;
                AudioTrackMetronomePlayer.Stop();
                PreviewButtonImage = _playImage;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refreshes the shared selector and sets its title and text before each opening. Callers
        /// treat a result of zero or less as no playlist chosen.
        /// </summary>
        private Task<int> OpenPlaylistSelectionDialog()
        {
            _playlistSelectorDialogViewModel.RefreshPlaylists();
            _playlistSelectorDialogViewModel.DialogTitle = AppResources.PracticeLoopsSelectPlaylist;
            _playlistSelectorDialogViewModel.DialogDescription = AppResources.PracticeLoopsSelectPlaylistDesc;

            return _playlistSelectorDialogStateManager.OpenDialogForResult<int>(_playlistSelectorDialogViewModel, 300);
        }

        /// <summary>
        /// Stops any preview, builds a share message from the loop's share id, posts a share
        /// interaction without awaiting it, and opens the system share task. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void ShareLoop(object obj)
        {
            try
            {
                StopAudioTrackMetronomePlayerIfPlaying();

                var shareTinyWebUrl = $"https://loops.example/{_openedLoopShareId}";
                var shareMessage = String.Format(AppResources.PurchaseLoopDialogShareLoopText, shareTinyWebUrl);

                PostOpenedLoopNonPurchaseInteractionEventAsync(LoopInteractionType.LoopShare);
                GenericTasksLauncher.OpenShareTextTask(shareMessage);
            }
            catch (Exception e)
            {
                e.LogException("WelrazoLoopsBrowser");
            }
        }

        /// <summary>
        /// Stops any preview, prevalidates the money purchase, asks for a playlist and confirms
        /// with the shown price before the paid download runs. A failed prevalidation returns
        /// without showing a dialog here.
        /// </summary>
        private async void PurchaseForMoney(object obj)
        {
            try
            {
                StopAudioTrackMetronomePlayerIfPlaying();
                IsPurchaseTransactionInProgress = true;

                var loopPrevalidationResult = await LoopDownloaderService.PrevalidateMoneyPurchaseAsync(_openedLoopId);
                if (!loopPrevalidationResult.IsSuccess) return;

                var selectedPlaylistId = await OpenPlaylistSelectionDialog();
                // default(int) is 0, so a cancelled selection and any non-positive id both end the
                // flow.
                if (selectedPlaylistId <= default(int)) return;

                if (!await DialogHelpers.ShowYesNoMessageDialog(
                    AppResources.AreYouSure,
                    String.Format(AppResources.PurchaseLoopDialogAreYouSureMoney, _localizedPriceWithDiscount))) return;

                await HandlePaidLoopDownloadProcess(_openedLoopId, selectedPlaylistId, PaymentSource.RealMoney);
            }
            finally
            {
                IsPurchaseTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Follows the same path as the money purchase, but prevalidation checks the points price.
        /// A failure shows a dialog when the result carries a title or content.
        /// </summary>
        private async void PurchaseForWelrazoPoints(object obj)
        {
            try
            {
                StopAudioTrackMetronomePlayerIfPlaying();
                IsPurchaseTransactionInProgress = true;

                var loopPrevalidationResult = await LoopDownloaderService.PrevalidateWelrazoPointsPurchaseAsync(_openedLoopId, WelrazoPointsPrice);
                if (!loopPrevalidationResult.IsSuccess)
                {
                    if (!String.IsNullOrEmpty(loopPrevalidationResult.ErrorTitle) || !String.IsNullOrEmpty(loopPrevalidationResult.ErrorContent))
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(loopPrevalidationResult.ErrorTitle, loopPrevalidationResult.ErrorContent);
                    }

                    return;
                }

                var selectedPlaylistId = await OpenPlaylistSelectionDialog();
                if (selectedPlaylistId <= default(int)) return;

                // The user's current balance is shown beside the price in the confirmation.
                var currentWelrazoPointsAmount = WelrazoPointsManager.GetCurrentWelrazoPointsAmount();
                var willShowYesNoDialog = await DialogHelpers.ShowYesNoMessageDialog(
                    AppResources.AreYouSure,
                    String.Format(AppResources.PurchaseLoopDialogAreYouSureCp, _welrazoPointsPrice, currentWelrazoPointsAmount));

                if (!willShowYesNoDialog) return;

                await HandlePaidLoopDownloadProcess(_openedLoopId, selectedPlaylistId, PaymentSource.WelrazoPoints);
            }
            finally
            {
                IsPurchaseTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Has no prevalidation step. It goes straight to playlist selection, confirmation and the
        /// free download.
        /// </summary>
        private async void DownloadForFree(object obj)
        {
            try
            {
                StopAudioTrackMetronomePlayerIfPlaying();
                IsPurchaseTransactionInProgress = true;

                var selectedPlaylistId = await OpenPlaylistSelectionDialog();
                if (selectedPlaylistId <= default(int)) return;

                var willShowYesNoDialog = await DialogHelpers.ShowYesNoMessageDialog(
                    AppResources.AreYouSure,
                    AppResources.PurchaseLoopDialogAreYouSureFree);

                if (!willShowYesNoDialog) return;

                await HandleFreeLoopDownloadProcess(_openedLoopId, selectedPlaylistId);
            }
            finally
            {
                IsPurchaseTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Sets up a non-cancelable progress dialog whose task runs on the thread pool, then
        /// returns the dialog's ShowAsync. Inside, the task purchases by the chosen source and
        /// stops on failure; a success grants any bonus, marks the loop owned and raises
        /// OnLoopPurchased before the download and the offer to open the playlist.
        /// </summary>
        private Task HandlePaidLoopDownloadProcess(Guid purchasingLoopId, int selectedPlaylistId, PaymentSource paymentSource)
        {
            var loopDownloadingProgressDialog = DependencyResolver.GetProgressDialog();
            loopDownloadingProgressDialog.Title = AppResources.PurchaseLoopDialogDownloadingContent;
            loopDownloadingProgressDialog.IsCancelable = false;
            loopDownloadingProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                var purchasingTask = new LoopDownloaderResult();
                LoopDownloaderResult downloadingTask;

                if (paymentSource == PaymentSource.WelrazoPoints)
                {
                    purchasingTask = await LoopDownloaderService.PurchaseContentWithWelrazoPointsAsync(
                        purchasingLoopId,
                        _openedLoopPriceTier,
                        progressMessage => loopDownloadingProgressDialog.SetProgressMessage(progressMessage));
                }
                else if (paymentSource == PaymentSource.RealMoney)
                {
                    purchasingTask = await LoopDownloaderService.PurchaseContentWithMoneyAsync(
                        purchasingLoopId,
                        _openedLoopPriceTier,
                        _openedLoopAdFreeTimeBonusSeconds,
                        _openedLoopStoreProductId,
                        progressMessage => loopDownloadingProgressDialog.SetProgressMessage(progressMessage));
                }

                // A failed purchase shows a dialog only when it carries a title or content.
                // Nothing is marked as owned.
                if (!purchasingTask.IsSuccess)
                {
                    if (!String.IsNullOrEmpty(purchasingTask.ErrorTitle) || !String.IsNullOrEmpty(purchasingTask.ErrorContent))
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(purchasingTask.ErrorTitle, purchasingTask.ErrorContent);
                    }

                    return;
                }

                if (paymentSource == PaymentSource.RealMoney)
                {
                    // For example, a non-discounted money purchase with 600 bonus seconds adds 600
                    // to the remaining offline time and reports 10 minutes.
                    if (!_isDiscountApplied) // Never grant any offline time for the "discount purchases"
                    {
                        StaticValues.Settings.RemainingOfflineTimeSeconds += _openedLoopAdFreeTimeBonusSeconds;
                        _toastDisplayer.ShowToast(string.Format(AppResources.PurchaseLoopDialogBonusGranted, _openedLoopAdFreeTimeBonusSeconds / 60));
                    }
                }

                // Ownership is shown before the download starts, so a failed download still leaves
                // the dialog in its purchased state.
                PurchaseInfoText = AppResources.PurchaseLoopDialogContentAlreadyPurchased;
                IsPurchaseInfoTextVisible = true;
                IsBonusInfoTextVisible = false;
                IsFreeOfCharge = true;
                OnLoopPurchased?.Invoke(this, purchasingLoopId);

                downloadingTask = await LoopDownloaderService.DownloadWelrazoLoopContentsAsync(
                    _openedLoopId,
                    selectedPlaylistId,
                    progressMessage => loopDownloadingProgressDialog.SetProgressMessage(progressMessage));

                if (!downloadingTask.IsSuccess)
                {
                    if (!String.IsNullOrEmpty(downloadingTask.ErrorTitle) || !String.IsNullOrEmpty(downloadingTask.ErrorContent))
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(downloadingTask.ErrorTitle, downloadingTask.ErrorContent);
                    }

                    return;
                }

                var willShowYesNoDialog = await DialogHelpers.ShowYesNoMessageDialog(
                    AppResources.Success,
                    AppResources.PurchaseLoopDialogSuccessOpenPlaylist);
                if (!willShowYesNoDialog) return;

                // Subscribers to this message key receive the selected playlist id and can open
                // that playlist.
                MessagingCenter.Send(
                    this,
                    "OnPurchaseLoopDialogOpenPlaylistRequested",
                    selectedPlaylistId);

                return;
            });

            return loopDownloadingProgressDialog.ShowAsync();
        }

        /// <summary>
        /// Unlike the paid flow, this marks the loop as owned and raises OnLoopPurchased first. It
        /// then calls the free purchase and the download in order inside the progress dialog's
        /// background task.
        /// </summary>
        private Task HandleFreeLoopDownloadProcess(Guid purchasingLoopId, int selectedPlaylistId)
        {
            var loopDownloadingProgressDialog = DependencyResolver.GetProgressDialog();
            loopDownloadingProgressDialog.Title = AppResources.PurchaseLoopDialogDownloadingContent;
            loopDownloadingProgressDialog.IsCancelable = false;
            loopDownloadingProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                PurchaseInfoText = AppResources.PurchaseLoopDialogContentAlreadyPurchased;
                IsPurchaseInfoTextVisible = true;
                IsBonusInfoTextVisible = false;
                IsFreeOfCharge = true;
                OnLoopPurchased?.Invoke(this, purchasingLoopId);

                await LoopDownloaderService.PurchaseContentForFreeAsync(
                    purchasingLoopId,
                    _openedLoopPriceTier,
                    progressMessage => loopDownloadingProgressDialog.SetProgressMessage(progressMessage));

                var downloadingTask = await LoopDownloaderService.DownloadWelrazoLoopContentsAsync(
                    _openedLoopId,
                    selectedPlaylistId,
                    progressMessage => loopDownloadingProgressDialog.SetProgressMessage(progressMessage));

                if (!downloadingTask.IsSuccess)
                {
                    // Unlike the paid flow, the error dialog is shown here even when both title
                    // and content are empty.
                    await DialogHelpers.ShowSimpleMessageDialog(downloadingTask.ErrorTitle, downloadingTask.ErrorContent);
                    return;
                }

                var willShowYesNoDialog = await DialogHelpers.ShowYesNoMessageDialog(
                    AppResources.Success,
                    AppResources.PurchaseLoopDialogSuccessOpenPlaylist);
                if (!willShowYesNoDialog) return;

                MessagingCenter.Send(
                    this,
                    "OnPurchaseLoopDialogOpenPlaylistRequested",
                    selectedPlaylistId);

                return;
            });

            return loopDownloadingProgressDialog.ShowAsync();
        }

        /// <summary>
        /// Opens the privacy policy address supplied by StaticHelpers through the platform task
        /// launcher.
        /// </summary>
        private void PrivacyPolicyHyperlinkTapped(object obj)
        {
            GenericTasksLauncher.OpenWebUri(StaticHelpers.GetPrivacyPolicyUrl());
        }

        /// <summary>
        /// Opens the terms of use address supplied by StaticHelpers through the platform task
        /// launcher.
        /// </summary>
        private void TermsOfUseHyperlinkTapped(object obj)
        {
            GenericTasksLauncher.OpenWebUri(StaticHelpers.GetTermsOfUseUrl());
        }

        /// <summary>
        /// Chooses the purchase call inside HandlePaidLoopDownloadProcess. The values start at 1,
        /// so the default 0 matches neither branch.
        /// </summary>
        private enum PaymentSource
        {
            WelrazoPoints = 1,
            RealMoney = 2
        }
    }
}
