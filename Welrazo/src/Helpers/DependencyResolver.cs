/*
 * Central factory for the app's services: each method returns one interface implementation, either
 * fetched from the Xamarin.Forms DependencyService, which holds platform-specific implementations,
 * or built with new for cross-platform classes. Composite services are assembled by calling other
 * methods here, so resolving one object can build a whole graph; for example, the cloud backup
 * service builds the missing-tracks picker, which in turn builds a loop downloader. No state is
 * kept in this class. Objects built with new are fresh on every call, while DependencyService
 * lookups without NewInstance return one global instance per interface.
 */
using Welrazo.AnimatedDialogs.StateManager;
using Welrazo.WelrazoCloud;
using Welrazo.WelrazoCloud.Mappers;
using Welrazo.WelrazoCloud.Providers;
using Welrazo.Interfaces;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeCharts.Repositories;
using Welrazo.Cryptography;
using Welrazo.PracticeLoops.RestClient;
using Welrazo.PracticeLoops.Services;
using Welrazo.Timing;
using Shared.AdControls.Interfaces;
using Shared.Billing.Abstractions;
using Shared.Billing.Service;
using Shared.CameraControl.Interfaces;
using Shared.FilePicker.Interfaces;
using Shared.NativeDialogs.Interfaces;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;
using Shared.PlatformComponents.DeviceInfo.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Shared.PlatformComponents.HardwareKeyboardManager.Interfaces;
using Shared.PlatformComponents.InternetConnectionGuard.Interfaces;
using Shared.PlatformComponents.ScreenSleepManager.Interfaces;
using Shared.PlatformComponents.SystemContextMenuManager.Interfaces;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Shared.PlatformComponents.VersionRetriever.Interfaces;
using ApiClient;
using Welrazo.Analytics.Engine;
using Welrazo.ExceptionsReporting;
using Welrazo.LocalServices;
using Welrazo.MetronomeAudioTrack.Engine.AudioConverters;
using Welrazo.Mappers;
using Welrazo.OfflineMode;
using Welrazo.PracticeLoops.Providers;
using Welrazo.PracticeLoops.Repositories;
using Welrazo.RestAds.Interfaces;
using Welrazo.RestAds.Management;
using Welrazo.RestAds.Providers;
using Welrazo.RestAds.Repositories;
using Welrazo.Licensing;
using Xamarin.Forms;
using IWelrazoLoopsApiManager = Welrazo.PracticeLoops.RestClient.IWelrazoLoopsApiManager;

namespace Welrazo.Helpers
{
    /// <summary>
    /// Like a Singleton, but everything is static.
    /// This methodology allows the developer to view the entire 
    /// dependency structure across the Solution at a single glance.
    /// </summary>
    public static class DependencyResolver
    {
        // Below properties resolving from a platform specific dependency service
        public static ISoundPlayer GetSoundPlayer()
        {
            // NewInstance makes DependencyService create a fresh object on every call, so each
            // caller gets its own sound player and no playback state is shared with other callers.
            return DependencyService.Get<ISoundPlayer>(DependencyFetchTarget.NewInstance);
        }

        public static IAudioPlayer GetAudioPlayer()
        {
            return DependencyService.Get<IAudioPlayer>(DependencyFetchTarget.NewInstance);
        }

        public static ISafeAreaInsetsProvider GetSafeAreaInsetsProvider()
        {
            // Without a fetch target, DependencyService returns its global instance, so every
            // caller shares one insets provider.
            return DependencyService.Get<ISafeAreaInsetsProvider>();
        }

        public static ISoundStreamManager GetSoundStreamManager()
        {
            // Each call gets its own stream manager; the audio-track metronome player below relies
            // on this, so each player it builds has a separate stream manager.
            return DependencyService.Get<ISoundStreamManager>(DependencyFetchTarget.NewInstance);
        }

        public static IScheduledStreamPlayer GetScheduledStreamPlayer()
        {
            // A new player per call, so each scheduled stream keeps its own playback state.
            return DependencyService.Get<IScheduledStreamPlayer>(DependencyFetchTarget.NewInstance);
        }

        public static ISoundAssetsProvider GetSoundAssetsProvider()
        {
            return DependencyService.Get<ISoundAssetsProvider>();
        }

        public static ILocalization GetLocalization()
        {
            return DependencyService.Get<ILocalization>();
        }

        public static IApplicationSettings GetApplicationSettings()
        {
            // Settings come from the single global instance, so a value written through one caller
            // is the object every other caller reads from.
            return DependencyService.Get<IApplicationSettings>();
        }

        public static IScreenSleepManager GetScreenSleepManager()
        {
            return DependencyService.Get<IScreenSleepManager>();
        }

        public static ISystemContextMenuBuilder GetSystemContextMenuBuilder()
        {
            return DependencyService.Get<ISystemContextMenuBuilder>();
        }

        public static BaseInAppBilling GetInAppBilling()
        {
            // The shared global billing instance; GetBillingService below wraps this same object.
            return DependencyService.Get<BaseInAppBilling>();
        }

        public static IBillingService GetBillingService()
        {
            // Each call wraps the global BaseInAppBilling in a new BillingService, so billing
            // services are distinct objects but all of them drive the same underlying platform
            // billing.
            return new BillingService(GetInAppBilling());
        }

        public static ITimer GetTimer()
        {
            // Timers are new instances, so starting or stopping one never affects another caller's
            // timer.
            return DependencyService.Get<ITimer>(DependencyFetchTarget.NewInstance);
        }

        public static ISQLiteRetriever GetDatabaseManager()
        {
            return DependencyService.Get<ISQLiteRetriever>();
        }

        public static IMessageDialog GetMessageDialog()
        {
            // Dialogs are fetched as new instances because callers configure them through
            // properties before showing them; a shared instance would carry the Title, Content or
            // buttons from one caller to the next.
            return DependencyService.Get<IMessageDialog>(DependencyFetchTarget.NewInstance);
        }

        public static IImageMessageDialog GetImageMessageDialog()
        {
            return DependencyService.Get<IImageMessageDialog>(DependencyFetchTarget.NewInstance);
        }

        public static IProgressDialog GetProgressDialog()
        {
            return DependencyService.Get<IProgressDialog>(DependencyFetchTarget.NewInstance);
        }

        public static ITextInputDialogManager GetTextInputDialog()
        {
            return DependencyService.Get<ITextInputDialogManager>(DependencyFetchTarget.NewInstance);
        }

        public static ICheckboxMessageDialog GetCheckboxMessageDialog()
        {
            return DependencyService.Get<ICheckboxMessageDialog>(DependencyFetchTarget.NewInstance);
        }

        public static IForegroundMetronomeService GetForegroundMetronomeService()
        {
            // A new foreground service object per call; whether the platform service behind it is
            // shared is up to the platform implementation.
            return DependencyService.Get<IForegroundMetronomeService>(DependencyFetchTarget.NewInstance);
        }

        public static IDirectoryMediaBrowser GetDirectoryMediaBrowser()
        {
            return DependencyService.Get<IDirectoryMediaBrowser>();
        }

        public static IDirectoryPicker GetDirectoryPicker()
        {
            // Pickers are new per call, so one picker session cannot overwrite another's pending
            // result.
            return DependencyService.Get<IDirectoryPicker>(DependencyFetchTarget.NewInstance);
        }

        public static IFilePicker GetFilePicker()
        {
            return DependencyService.Get<IFilePicker>(DependencyFetchTarget.NewInstance);
        }

        public static ILocalFileManager GetLocalFileManager()
        {
            return DependencyService.Get<ILocalFileManager>();
        }

        public static IPublicFileManager GetPublicFileManager()
        {
            return DependencyService.Get<IPublicFileManager>();
        }

        public static ICameraRecordingParamsRetriever GetCameraRecordingParamsRetriever()
        {
            return DependencyService.Get<ICameraRecordingParamsRetriever>(DependencyFetchTarget.NewInstance);
        }

        public static IHostProcessManager GetHostProcessManager()
        {
            return DependencyService.Get<IHostProcessManager>(DependencyFetchTarget.NewInstance);
        }

        public static IInternetConnectionGuard GetInternetConnectionGuard()
        {
            return DependencyService.Get<IInternetConnectionGuard>();
        }

        public static IHardwareKeysListener GetHardwareKeyboardManager()
        {
            return DependencyService.Get<IHardwareKeysListener>(DependencyFetchTarget.NewInstance);
        }

        public static IAdInitializer GetIAdInitializer()
        {
            // Ad initializer and banner displayer are global instances, so initialization done
            // through one caller is visible to all callers.
            return DependencyService.Get<IAdInitializer>();
        }

        public static IBannerAdDisplayer GetIBannerAdDisplayer()
        {
            return DependencyService.Get<IBannerAdDisplayer>();
        }

        public static IRewardedVideoAdapter GetRewardedVideoAdapter()
        {
            // A new adapter per call, so each rewarded video request has its own adapter state.
            return DependencyService.Get<IRewardedVideoAdapter>(DependencyFetchTarget.NewInstance);
        }

        public static IApplicationVersionRetriever GetVersionRetriever()
        {
            return DependencyService.Get<IApplicationVersionRetriever>();
        }

        public static IDeviceInfoRetriever GetDeviceInfoRetriever()
        {
            return DependencyService.Get<IDeviceInfoRetriever>();
        }

        public static IGenericTasksLauncher GetGenericTasksLauncher()
        {
            return DependencyService.Get<IGenericTasksLauncher>();
        }

        public static IToastDisplayer GetToastDisplayer()
        {
            return DependencyService.Get<IToastDisplayer>();
        }

        public static IViewScreenshotTaker GetViewScreenshotTaker()
        {
            return DependencyService.Get<IViewScreenshotTaker>();
        }

        public static ISpeechEngine GetSpeechEngine()
        {
            // Each call returns a separate speech engine; LocalGetAudioMetronomeGenerator below
            // gets its own engine through this method.
            return DependencyService.Get<ISpeechEngine>(DependencyFetchTarget.NewInstance);
        }

        public static IPracticeReminder GetPracticeReminder()
        {
            return DependencyService.Get<IPracticeReminder>(DependencyFetchTarget.NewInstance);
        }

        public static IRestAdDisplayer GetRestAdDisplayer()
        {
            return DependencyService.Get<IRestAdDisplayer>();
        }

        // Below properties resolving from cross-platform services
        public static IOfflineModeTimeManager LocalGetOfflineModeTimeManager()
        {
            // From here on, most methods build their object with new, so each call returns a
            // separate instance and nothing is shared through this class.
            return new OfflineModeTimeManager();
        }

        public static IFlatMapper LocalGetFlatMapper()
        {
            return new FlatMapper();
        }

        public static IRestAdsRotator LocalGetRestAdsRotator()
        {
            return new RestAdsRotator();
        }
        
        public static IRestAdsManager LocalGetRestAdsManager()
        {
            return new RestAdsManager();
        }

        public static IExceptionsReportingManager LocalGetExceptionsReportingManager()
        {
            return new ExceptionsReportingManager();
        }

        public static IWelrazoCloudManager LocalGetWelrazoCloudManager()
        {
            return new WelrazoCloudManager();
        }

        public static IWelrazoCloudBackupService LocalGetWelrazoCloudBackupService()
        {
            // Builds its whole dependency graph up front: the missing-tracks picker alone
            // constructs two API managers and a loop downloader, and the license manager gets its
            // own resource manager and AesManager.
            return new WelrazoCloudBackupService(
                LocalGetWelrazoCloudManager(),
                GetGenericTasksLauncher(), 
                LocalGetBidirectionalWelrazoDataToDtoMapper(), 
                LocalGetMissingAudioTracksPicker(), 
                LocalGetWelrazoPointsManager(), 
                LocalGetLicenseManager(), 
                GetAnalyticsEventLogger());
        }

        public static IWelrazoCloudLoopsApiManager LocalGetWelrazoCloudLoopsApiManager()
        {
            // Passes factories rather than instances. The loops client, bound to the cloud API
            // base address, and the settings provider are created only when the manager invokes
            // these delegates, and each invocation of the settings delegate constructs a new
            // provider.
            return new WelrazoCloudLoopsApiManager(
                () => WelrazoCloudApiClient.GetLoopsManager("https://cloudapi.example", true), 
                () => LocalGetWelrazoCloudSettingsProvider(), 
                LocalGetPracticeLoopsPurchasesRepository);
        }

        /// <summary>
        /// The return type is written fully qualified; it is the same type that the alias at the
        /// top of the file names.
        /// </summary>
        public static Welrazo.PracticeLoops.RestClient.IWelrazoLoopsApiManager LocalGetWelrazoLoopsApiManager()
        {
            // Token storage, credentials and mapper are passed as method groups, so, like the two
            // client lambdas, they are resolved only when invoked. The authenticator and the
            // requests manager are both bound to the same loops API base address.
            return new WelrazoLoopsApiManager(
                LocalGetWelrazoLoopsApiEncryptedJwtTokenStorageProvider, 
                LocalGetWelrazoLoopsApiCredentialsProvider, 
                () => WelrazoLoopsApiClient.GetClientAuthenticator("https://loopsapi.example", true), 
                () => WelrazoLoopsApiClient.GetWelrazoLoopsRequestsManager("https://loopsapi.example", true), 
                LocalGetFlatMapper);
        }

        public static ILoopDownloaderService LocalGetLoopDownloaderService()
        {
            // Takes fifteen factory delegates, one per collaborator, in constructor parameter
            // order. Lambdas and method groups behave the same here: each invocation yields a new
            // object, or, for DependencyService-backed ones such as the toast displayer or local
            // file manager, the shared global object.
            return new LoopDownloaderService(() => LocalGetWelrazoPointsManager(), () => LocalGetWelrazoCloudManager(), LocalGetWelrazoLoopsApiManager, LocalGetWelrazoCloudLoopsApiManager, GetBillingService, LocalGetLicenseManager, LocalGetPracticeLoopsPurchasesRepository, LocalGetRestAdsSettingsProvider, GetGenericTasksLauncher, LocalGetFlatMapper, LocalGetAesManager, LocalGetMp3ToPcmFloatAudioConverter, GetLocalFileManager, GetToastDisplayer, GetAnalyticsEventLogger);
        }

        public static IPracticeLoopsPurchasesRepository LocalGetPracticeLoopsPurchasesRepository()
        {
            // Each call gives the repository its own AesManager, because LocalGetAesManager builds
            // a fresh one every time.
            return new PracticeLoopsPurchasesRepository(LocalGetAesManager());
        }

        public static ILoopsDataLanguageProvider LocalGetLoopsDataLanguageProvider()
        {
            return new LoopsDataLanguageProvider(GetLocalization());
        }

        public static IAnalyticsEventLogger GetAnalyticsEventLogger()
        {
            // Resolved through DependencyService even though it sits among the cross-platform
            // factories, so every caller receives the one global platform logger.
            return DependencyService.Get<IAnalyticsEventLogger>();
        }

        public static IAesManager LocalGetAesManager()
        {
            return new AesManager();
        }

        public static ILicenseManager LocalGetLicenseManager()
        {
            // The license manager combines a new resource manager, a new AesManager and the global
            // application settings.
            return new LicenseManager(LocalGetResourceManager(), LocalGetAesManager(), GetApplicationSettings());
        }

        public static IMissingAudioTracksPicker LocalGetMissingAudioTracksPicker()
        {
            // Building this picker eagerly constructs the loops API manager, the cloud loops API
            // manager and a complete LoopDownloaderService with all fifteen of its factories.
            return new MissingAudioTracksPicker(GetLocalFileManager(), LocalGetAesManager(), LocalGetAudioTrackAudioParametersReader(), LocalGetWelrazoLoopsApiManager(), LocalGetWelrazoCloudLoopsApiManager(), LocalGetLoopDownloaderService());
        }

        public static IResourceManager LocalGetResourceManager()
        {
            return new ResourceManagerImpl();
        }

        public static IAnimatedDialogStateManager LocalGetAnimatedDialogStateManager()
        {
            return new AnimatedDialogStateManager();
        }

        public static IDateTimePeriodService LocalGetDateTimePeriodService()
        {
            return new DateTimePeriodService();
        }

        public static IMetronomeRenderer<TSamples> LocalGetMetronomeRenderer<TSamples>()
        {
            // Generic over the sample type: the streaming metronome below asks for byte samples,
            // and the audio-track player asks for float samples.
            return new MetronomeRenderer<TSamples>();
        }

        /// <summary>
        /// Android and iOS both get the same PCM 16-bit streaming metronome, fed by a byte-sample
        /// renderer and the global sound assets provider.
        /// </summary>
        public static IMetronome LocalGetMetronome()
        {
            // Use standard Timer based metronome on Windows
            if (Device.RuntimePlatform == "Android")
            {
                // On Android use a streaming 16-bit interger based player
                return new Pcm16ByteStreamingMetronome(GetSoundAssetsProvider(), LocalGetMetronomeRenderer<byte>());
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                // On iOS use streaming 16-bit integer based player
                return new Pcm16ByteStreamingMetronome(GetSoundAssetsProvider(), LocalGetMetronomeRenderer<byte>());
            }

            // Any RuntimePlatform value other than the two strings above falls through to the
            // timer-based metronome.
            return new TimerMetronome();
        }

        public static IAudioTrackMetronomePlayer LocalGetAudioTrackMetronomePlayer()
        {
            // Each player gets a new stream manager (NewInstance) and a float-sample renderer,
            // while sharing the global sound assets provider.
            return new AudioTrackMetronomePlayer(GetSoundStreamManager(), GetSoundAssetsProvider(),LocalGetMetronomeRenderer<float>());
        }

        public static IAudioTrackMetronomeShaper LocalGetAudioTrackMetronomeShaper()
        {
            return new AudioTrackMetronomeShaper();
        }

        public static IAudioTrackAudioParametersReader LocalGetAudioTrackAudioParametersReader()
        {
            return new AudioTrackAudioParametersReader();
        }

        public static IAudioConverter LocalGetMp3ToPcmFloatAudioConverter()
        {
            // The converter reads and writes through the global local file manager.
            return new Mp3ToPcmFloatAudioConverter(GetLocalFileManager());
        }

        public static IAudioMetronomeGenerator LocalGetAudioMetronomeGenerator()
        {
            // Each generator receives its own speech engine, because GetSpeechEngine fetches a new
            // instance.
            return new AudioMetronomeGenerator(GetSpeechEngine());
        }

        public static IWelrazoCloudSettingsProvider LocalGetWelrazoCloudSettingsProvider()
        {
            return new WelrazoCloudSettingsProvider();
        }

        public static IRestApiEncryptedJwtTokenStorageProvider LocalGetWelrazoLoopsApiEncryptedJwtTokenStorageProvider()
        {
            return new WelrazoLoopsApiEncryptedJwtTokenStorageProvider();
        }

        public static IRestAdsSettingsProvider LocalGetRestAdsSettingsProvider()
        {
            return new RestAdsSettingsProvider();
        }

        public static IRestAdsRepository LocalGetRestAdsRepository()
        {
            return new RestAdsRepository();
        }

        public static IRestApiCredentialsProvider LocalGetWelrazoRestApiCredentialsProvider()
        {
            // Two providers share the IRestApiCredentialsProvider interface; the loops API manager
            // is wired to the loops variant below, not to this one.
            return new WelrazoRestApiCredentialsProvider();
        }

        public static IRestApiCredentialsProvider LocalGetWelrazoLoopsApiCredentialsProvider()
        {
            return new WelrazoLoopsApiCredentialsProvider();
        }

        public static IBidirectionalWelrazoDataToDtoMapper LocalGetBidirectionalWelrazoDataToDtoMapper()
        {
            return new BidirectionalWelrazoDataToDtoMapper();
        }

        public static IPracticeTimeTracker LocalGetPracticeTimeTracker()
        {
            return new PracticeTimeTracker();
        }

        public static IAchievementRewarder LocalGetAchievementRewarder()
        {
            // The rewarder gets a new WelrazoPointsManager, a different object from the ones the
            // backup service or loop downloader receive.
            return new AchievementRewarder(LocalGetWelrazoPointsManager());
        }

        public static IWelrazoPointsManager LocalGetWelrazoPointsManager()
        {
            return new WelrazoPointsManager();
        }

        public static IAchievementDataProvider LocalGetAchievementDataProvider()
        {
            return new AchievementDataProvider();
        }

        public static IAchievementRequirementService LocalGetAchievementRequirementService()
        {
            return new AchievementRequirementService();
        }

        public static IAchievementEvaluatorsProvider LocalGetAchievementEvaluatorsProvider()
        {
            return new AchievementEvaluatorsProvider();
        }

        public static IAchievementsEvaluator LocalGetAchievementsEvaluator()
        {
            // The evaluator is built from a new summed-charts repository, a new achievements
            // repository, new evaluator and data providers, a new notification displayer and the
            // global analytics logger.
            return new AchievementsEvaluator(LocalGetSummedPracticeChartsRepository(), LocalGetAchievementsRepository(), LocalGetAchievementEvaluatorsProvider(), LocalGetAchievementDataProvider(), LocalGetActionNotificationDisplayer(), GetAnalyticsEventLogger());
        }

        public static IAchievementsRepository LocalGetAchievementsRepository()
        {
            return new AchievementsRepository();
        }

        public static IPendingSynchronizationPracticeChartsRepository LocalGetPendingSynchronizationPracticeChartsRepository()
        {
            return new PendingSynchronizationPracticeChartsRepository();
        }

        public static IWelrazoCloudSynchronizedPracticeChartsRepository LocalGetWelrazoCloudSynchronizedPracticeChartsRepository()
        {
            return new WelrazoCloudSynchronizedPracticeChartsRepository();
        }

        public static ISummedPracticeChartsRepository LocalGetSummedPracticeChartsRepository()
        {
            return new SummedPracticeChartsRepository();
        }

        public static IActionNotificationDisplayer LocalGetActionNotificationDisplayer()
        {
            return new ActionNotificationDisplayer();
        }
    }
}
