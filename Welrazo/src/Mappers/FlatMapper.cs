/*
 * Converts between app models and API DTOs through one generic entry point, which picks a
 * dedicated mapping executor by the exact pair of type arguments. Each supported pair gets a new
 * executor whose Map does the actual conversion; FlatMapper itself keeps no state and no cache.
 * Several types map both ways, while others exist in one direction only, such as LoopDetails to
 * MetronomeModel. A pair that is not listed ends in an ArgumentException, so a new mapping needs
 * both an executor and a branch here.
 */
namespace Welrazo.Mappers
{
    using ApiClient.DTO.WelrazoCloudBackups;
    using ApiClient.DTO.WelrazoLoops.Config;
    using ApiClient.DTO.WelrazoLoops.Files;
    using ApiClient.DTO.WelrazoLoops.Metadata;
    using ApiClient.DTO.WelrazoLoops.Telemetry;
    using Welrazo.WelrazoCloud.Mappers.MappingExecutors;
    using Welrazo.WelrazoCloud.Models;
    using Welrazo.Models;
    using Welrazo.PracticeCharts.Models;
    using Welrazo.PracticeLoops.Mappers.MappingExecutors;
    using Welrazo.PracticeLoops.Models;
    using System;

    public class FlatMapper : IFlatMapper
    {
        /// <summary>
        /// Dispatch compares typeof on the generic arguments, not the runtime type of source.
        /// Calling Map&lt;object, PlaylistDTO&gt; with a PlaylistModel, or using a subclass as
        /// TSource, therefore falls through to the exception. Each pair appears once, so the order
        /// of the branches does not change the result.
        /// </summary>
        public TDestination Map<TSource, TDestination>(TSource source)
        {
            if (typeof(TSource) == typeof(PlaylistModel) && typeof(TDestination) == typeof(PlaylistDTO))
            {
                // The cast goes through object because the compiler cannot relate the concrete
                // executor to the open TSource and TDestination. It succeeds only if the executor
                // implements exactly this interface pair.
                return ((IMappingExecutor<TSource, TDestination>)(object)new PlaylistModelToPlaylistDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(MetronomeSequenceModel) && typeof(TDestination) == typeof(MetronomeSequenceDTO))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new MetronomeSequenceModelToMetronomeSequenceDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(MetronomeMarkerModel) && typeof(TDestination) == typeof(MetronomeMarkerDTO))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new MetronomeMarkerModelToMetronomeMarkerDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(MetronomeModel) && typeof(TDestination) == typeof(MetronomeDTO))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new MetronomeModelToMetronomeDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(AudioTrackMetronomeSettingsModel) && typeof(TDestination) == typeof(AudioTrackMetronomeSettingsDTO))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new AudioTrackMetronomeSettingsToAudioTrackMetronomeSettingsDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(PlaylistDTO) && typeof(TDestination) == typeof(PlaylistModel))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new PlaylistDTOToPlaylistModelMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(MetronomeSequenceDTO) && typeof(TDestination) == typeof(MetronomeSequenceModel))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new MetronomeSequenceDTOToMetronomeSequenceModelMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(MetronomeMarkerDTO) && typeof(TDestination) == typeof(MetronomeMarkerModel))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new MetronomeMarkerDTOToMetronomeMarkerModelMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(MetronomeDTO) && typeof(TDestination) == typeof(MetronomeModel))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new MetronomeDTOToMetronomeModelMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(AudioTrackMetronomeSettingsDTO) && typeof(TDestination) == typeof(AudioTrackMetronomeSettingsModel))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new AudioTrackMetronomeSettingsDTOToAudioTrackMetronomeSettingsModelMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(PracticeChartsEntry) && typeof(TDestination) == typeof(PracticeChartsEntryDTO))
            {
                // Practice chart entries go out as PracticeChartsEntryDTO but come back as
                // WelrazoCloudSynchronizedPracticeChartsEntry, not as PracticeChartsEntry, so a
                // round trip changes the type.
                return ((IMappingExecutor<TSource, TDestination>)(object)new PracticeChartsEntryToPracticeChartsEntryDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(PracticeChartsEntryDTO) && typeof(TDestination) == typeof(WelrazoCloudSynchronizedPracticeChartsEntry))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new PracticeChartsEntryDTOToWelrazoCloudSynchronizedPracticeChartsEntryMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(AchievementEntry) && typeof(TDestination) == typeof(AchievementEntryDTO))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new AchievementEntryToAchievementEntryDTOMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(AchievementEntryDTO) && typeof(TDestination) == typeof(AchievementEntry))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new AchievementEntryDTOToAchievementEntryMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(AccountBackupInfoDTO) && typeof(TDestination) == typeof(AccountBackupInfo))
            {
                // Backup info and the loop DTO branches down through BinaryInfoDTO map only from
                // DTO to app type; no branch maps them back.
                return ((IMappingExecutor<TSource, TDestination>)(object)new AccountBackupInfoDTOToAccountBackupInfoMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(LoopHeaderDTO) && typeof(TDestination) == typeof(LoopHeader))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new LoopHeaderDTOToLoopHeaderMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(TagDTO) && typeof(TDestination) == typeof(LoopTag))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new TagDTOToLoopTagMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(LoopDetailsDTO) && typeof(TDestination) == typeof(LoopDetails))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new LoopDetailsDTOToLoopDetailsMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(PriceTierInfoDTO) && typeof(TDestination) == typeof(PriceTierInfo))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new PriceTierInfoDTOToPriceTierInfoMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(BinaryInfoDTO) && typeof(TDestination) == typeof(BinaryInfo))
            {
                return ((IMappingExecutor<TSource, TDestination>)(object)new BinaryInfoDTOToBinaryInfoMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(LoopDetails) && typeof(TDestination) == typeof(MetronomeModel))
            {
                // This is the only branch between two app-side types, not across the DTO boundary.
                return ((IMappingExecutor<TSource, TDestination>)(object)new LoopDetailsToMetronomeModelMappingExecutor()).Map(source);
            }
            else if (typeof(TSource) == typeof(LoopInteractionEvent) && typeof(TDestination) == typeof(LoopInteractionEventDTO))
            {
                // Telemetry maps one way only, from the app event to its DTO.
                return ((IMappingExecutor<TSource, TDestination>)(object)new LoopInteractionEventToLoopInteractionEventDTOMappingExecutor()).Map(source);
            }
            else
            {
                // Reached for any pair that is not listed. The message names both types, so
                // Map<string, int> reports String -> Int32.
                throw new ArgumentException($"Wrong types selected for flat mapping: {typeof(TSource).Name} -> {typeof(TDestination).Name}");
            }
        }
    }
}
