using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;
using Welrazo.Cryptography;
using Welrazo.Helpers;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.Models;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.RestClient;
using Welrazo.PracticeLoops.Services;
using Welrazo.Strings;

namespace Welrazo.LocalServices
{
    /// <summary>
    /// Brings back the audio files of metronomes restored from a cloud backup, which holds no audio:
    /// practice loops are downloaded again, other audio tracks are picked by the user. Each
    /// metronome found again gets its new path saved in the database.
    /// </summary>
    public class MissingAudioTracksPicker : IMissingAudioTracksPicker
    {
        private const string AudioTracksDirectory = "AudioTracks";

        private readonly ILocalFileManager _localFileManager;
        private readonly IAesManager _aesManager;
        private readonly IAudioTrackAudioParametersReader _audioTrackAudioParametersReader;
        private readonly IWelrazoLoopsApiManager _welrazoLoopsApiManager;
        private readonly IWelrazoCloudLoopsApiManager _welrazoCloudLoopsApiManager;
        private readonly ILoopDownloaderService _loopDownloaderService;

        public MissingAudioTracksPicker(ILocalFileManager localFileManager, IAesManager aesManager, IAudioTrackAudioParametersReader audioTrackAudioParametersReader,
            IWelrazoLoopsApiManager welrazoLoopsApiManager, IWelrazoCloudLoopsApiManager welrazoCloudLoopsApiManager, ILoopDownloaderService loopDownloaderService)
        {
            _localFileManager = localFileManager;
            _aesManager = aesManager;
            _audioTrackAudioParametersReader = audioTrackAudioParametersReader;
            _welrazoLoopsApiManager = welrazoLoopsApiManager;
            _welrazoCloudLoopsApiManager = welrazoCloudLoopsApiManager;
            _loopDownloaderService = loopDownloaderService;
        }

        /// <summary>
        /// Only loops owned, or taken as demo, on this device or in the cloud are downloaded; the
        /// others keep their missing path.
        /// </summary>
        public async Task DownloadMissingPracticeLoopsAsync(IEnumerable<MetronomeModel> metronomesMissingPracticeLoops, Action<string> progressMessagesCallback)
        {
            // Synchronizing first brings in the loops this account owns from other devices.
            List<PracticeLoopsPurchase> practiceLoopsPurchases = await _welrazoCloudLoopsApiManager.SynchronizeLocalWithWelrazoCloudOwnedLoopIds().ConfigureAwait(false);

            foreach (MetronomeModel metronome in metronomesMissingPracticeLoops)
            {
                if (!Guid.TryParse(_aesManager.Decrypt(Convert.FromBase64String(metronome.EncryptedLoopId)), out Guid loopId))
                {
                    continue;
                }

                PracticeLoopsPurchase practiceLoopsPurchase = practiceLoopsPurchases.FirstOrDefault(plp => plp.LoopId == loopId);
                if (practiceLoopsPurchase == null
                    || (practiceLoopsPurchase.LoopOwnershipStatus != LoopOwnershipStatus.Owned && practiceLoopsPurchase.LoopOwnershipStatus != LoopOwnershipStatus.Demo))
                {
                    continue;
                }

                LoopDetails loopDetails = await _welrazoLoopsApiManager.GetLoopDetailsAsync(loopId).ConfigureAwait(false);
                if (loopDetails?.BinaryFileIds == null || !loopDetails.BinaryFileIds.Any())
                {
                    continue;
                }

                // The same file the loop downloader writes.
                Guid binaryFileId = loopDetails.BinaryFileIds[0];
                string loopPath = Path.Combine(AudioTracksDirectory, string.Format("{0}.loop", binaryFileId));
                if (!_localFileManager.GetFileInfo(loopPath).Exists
                    && !(await _loopDownloaderService.DownloadWelrazoLoopBinaryAsync(binaryFileId, progressMessagesCallback).ConfigureAwait(false)).IsSuccess)
                {
                    continue;
                }

                metronome.AudioTrackFullPath = loopPath;
                StaticValues.Database.UpdateMetronome(metronome);
            }
        }

        /// <summary>
        /// Asks, metronome by metronome, whether to pick the file now; a picked file is copied
        /// into the app's audio tracks and used only if its format is supported.
        /// </summary>
        public async Task TryPickMissingAudioTracks(IEnumerable<MetronomeModel> metronomesMissingAudioTracks)
        {
            foreach (MetronomeModel metronome in metronomesMissingAudioTracks)
            {
                if (_localFileManager.GetFileInfo(metronome.AudioTrackFullPath).Exists
                    || !await DialogHelpers.ShowYesNoMessageDialog(metronome.Name, AppResources.MissingAudioTrackPickPrompt))
                {
                    continue;
                }

                FileData fileData = await DependencyResolver.GetFilePicker().PickSingleFileAsync(FilePickerFilesType.Audio);
                if (fileData == null)
                {
                    continue;
                }

                string audioTrackPath = Path.Combine(AudioTracksDirectory, $"{Guid.NewGuid()}.{fileData.Extension}");
                await _localFileManager.CreateDirectoryIfNotExistsAsync(AudioTracksDirectory);
                await _localFileManager.CopyFileAsync(fileData, audioTrackPath);

                if (!_audioTrackAudioParametersReader.ReadAudioParameters(audioTrackPath).IsSupported())
                {
                    await _localFileManager.DeleteFileAsync(audioTrackPath);
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorOpeningFile);
                    continue;
                }

                metronome.AudioTrackFullPath = audioTrackPath;
                StaticValues.Database.UpdateMetronome(metronome);
            }
        }
    }
}
