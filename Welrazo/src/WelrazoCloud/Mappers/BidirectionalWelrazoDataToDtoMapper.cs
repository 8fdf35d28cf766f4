/*
 * Converts between the stored playlist models and the cloud backup DTOs in both directions,
 * walking each playlist, its metronomes, and each metronome's sequences, markers and audio-track
 * settings. The shallow copy of every node is delegated to the shared flat mapper, and this class
 * then attaches the nested children itself. The upload direction also collects the file paths of
 * metronomes that play an audio track, so the caller knows which files go with the data.
 */
using Welrazo.WelrazoCloud.Models;
using Welrazo.Models;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Mappers;
using System.Collections.Generic;
using ApiClient.DTO.WelrazoCloudBackups;

namespace Welrazo.WelrazoCloud.Mappers
{
    /// <summary>
    /// Both methods depend on the single flat mapper being able to resolve every model/DTO pair
    /// they request.
    /// </summary>
    public class BidirectionalWelrazoDataToDtoMapper : IBidirectionalWelrazoDataToDtoMapper
    {
        /// <summary>
        /// Obtained once in the constructor and reused for every node of every call.
        /// </summary>
        IFlatMapper _flatMapper;

        public BidirectionalWelrazoDataToDtoMapper()
        {
            _flatMapper = DependencyResolver.LocalGetFlatMapper();
        }

        /// <summary>
        /// Input playlists must already carry their metronomes, sequences and markers, since only
        /// what is loaded gets mapped; a null list or any null child collection makes a foreach
        /// throw NullReferenceException.
        /// </summary>
        public LocalDataToDtoMappingResult DeepMapLocalToDTO(List<PlaylistModel> deepReadStoredPlaylists)
        {
            var mappingResult = new WelrazoPlaylistsDTO {Playlists = new List<PlaylistDTO>()};
            // Paths are collected in playlist order and then metronome order, and duplicates are
            // kept.
            var audioTracks = new List<string>();
            foreach (var playlist in deepReadStoredPlaylists)
            {
                // The playlist executor returns an empty Metronomes list, which the loop below
                // fills.
                var playlistDTO = _flatMapper.Map<PlaylistModel, PlaylistDTO>(playlist);

                foreach (var metronome in playlist.Metronomes)
                {
                    var metronomeSequenceModelDto = new List<MetronomeSequenceDTO>();
                    var metronomeMarkersDTO = new List<MetronomeMarkerDTO>();

                    foreach (var metronomeSequenceModel in metronome.MetronomeSequences)
                    {
                        metronomeSequenceModelDto.Add(_flatMapper.Map<MetronomeSequenceModel, MetronomeSequenceDTO>(metronomeSequenceModel));
                    }

                    foreach (var metronomeMarker in metronome.MetronomeMarkers)
                    {
                        metronomeMarkersDTO.Add(_flatMapper.Map<MetronomeMarkerModel, MetronomeMarkerDTO>(metronomeMarker));
                    }

                    // Only these three metronome types contribute a path, so a plain metronome
                    // adds nothing even if a path is set.
                    if (metronome.MetronomeType == MetronomeType.AudioTrack ||
                        metronome.MetronomeType == MetronomeType.AudioTrackMetronome ||
                        metronome.MetronomeType == MetronomeType.PracticeLoop)
                    {
                        audioTracks.Add(metronome.AudioTrackFullPath);
                    }

                    var metronomeDTO = _flatMapper.Map<MetronomeModel, MetronomeDTO>(metronome);
                    metronomeDTO.MetronomeSequences = metronomeSequenceModelDto;
                    metronomeDTO.MetronomeMarkers = metronomeMarkersDTO;
                    // The settings executors return null for null input, so a metronome without
                    // settings keeps null here.
                    metronomeDTO.AudioTrackMetronomeSettings = _flatMapper.Map<AudioTrackMetronomeSettingsModel, AudioTrackMetronomeSettingsDTO>(metronome.AudioTrackMetronomeSettings);

                    playlistDTO.Metronomes.Add(metronomeDTO);
                }

                mappingResult.Playlists.Add(playlistDTO);
            }

            return new LocalDataToDtoMappingResult
            {
                WelrazoPlaylistsData = mappingResult,
                AudioTracksFullPaths = audioTracks
            };
        }

        /// <summary>
        /// Reverses DeepMapLocalToDTO, returning new models in the same playlist and metronome
        /// order; it reads no audio files.
        /// </summary>
        public List<PlaylistModel> DeepMapDTOToLocal(WelrazoPlaylistsDTO welrazoPlaylists)
        {
            var mappingResult = new List<PlaylistModel>();
            foreach (var playlist in welrazoPlaylists.Playlists)
            {
                var playlistModel = _flatMapper.Map<PlaylistDTO, PlaylistModel>(playlist);

                foreach (var metronome in playlist.Metronomes)
                {
                    // The metronome executor gives empty sequence and marker lists, which the two
                    // loops below fill.
                    var metronomeModel = _flatMapper.Map<MetronomeDTO, MetronomeModel>(metronome);

                    foreach (var metronomeSequenceDTO in metronome.MetronomeSequences)
                    {
                        metronomeModel.MetronomeSequences.Add(_flatMapper.Map<MetronomeSequenceDTO, MetronomeSequenceModel>(metronomeSequenceDTO));
                    }

                    foreach (var metronomeMarkerDTO in metronome.MetronomeMarkers)
                    {
                        metronomeModel.MetronomeMarkers.Add(_flatMapper.Map<MetronomeMarkerDTO, MetronomeMarkerModel>(metronomeMarkerDTO));
                    }

                    // Missing settings map to null instead of failing the whole restore.
                    metronomeModel.AudioTrackMetronomeSettings = _flatMapper.Map<AudioTrackMetronomeSettingsDTO, AudioTrackMetronomeSettingsModel>(metronome.AudioTrackMetronomeSettings);

                    playlistModel.Metronomes.Add(metronomeModel);
                }
                mappingResult.Add(playlistModel);
            }

            return mappingResult;
        }
    }
}
