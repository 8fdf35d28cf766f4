/*
 * Converts an account backup summary received from the API client into the app's own model. Each
 * of the three sections (achievements, playlists and practice charts) is copied field by field
 * into a fresh object only when the source has that section. A missing section stays null in the
 * result rather than becoming an empty object. A null source is rejected with an
 * ArgumentException.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.WelrazoCloud.Models;
using Welrazo.Mappers;
using System;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
    public class AccountBackupInfoDTOToAccountBackupInfoMappingExecutor: IMappingExecutor<AccountBackupInfoDTO, AccountBackupInfo>
    {
        public AccountBackupInfo Map(AccountBackupInfoDTO source)
        {
            // Callers must pass a source, because a null source throws instead of producing a null
            // result.
            if (source == null)
            {
                throw new ArgumentException(nameof(source));
            }

            #region AchievementsBackupInfo

            // Stays null when the source has no achievements section, so callers must check each
            // section before using it.
            AchievementsBackupInfo achievementsBackupInfo = null;
            if (source.AchievementsBackupInfo != null)
            {
                achievementsBackupInfo = new AchievementsBackupInfo();
                achievementsBackupInfo.ModificationDate = source.AchievementsBackupInfo.ModificationDate;
                achievementsBackupInfo.SynchronizedWelrazoPoints = source.AchievementsBackupInfo.SynchronizedWelrazoPoints;
            }
            #endregion

            #region PlaylistsBackupInfo

            PlaylistsBackupInfo playlistsBackupInfo = null;
            if (source.PlaylistsBackupInfo != null)
            {
                playlistsBackupInfo = new PlaylistsBackupInfo();
                playlistsBackupInfo.Version = source.PlaylistsBackupInfo.Version;
                playlistsBackupInfo.ModificationDate = source.PlaylistsBackupInfo.ModificationDate;
                playlistsBackupInfo.PlaylistsCount = source.PlaylistsBackupInfo.PlaylistsCount;
                playlistsBackupInfo.MetronomesCount = source.PlaylistsBackupInfo.MetronomesCount;
            }
            #endregion

            #region PracticeChartsBackupInfo

            PracticeChartsBackupInfo practiceChartsBackupInfo = null;
            if (source.PracticeChartsBackupInfo != null)
            {
                // Practice charts carry only a modification date, and nothing else is copied for
                // them.
                practiceChartsBackupInfo = new PracticeChartsBackupInfo();
                practiceChartsBackupInfo.ModificationDate = source.PracticeChartsBackupInfo.ModificationDate;
            }
            #endregion

            return new AccountBackupInfo
            {
                AchievementsBackupInfo = achievementsBackupInfo,
                PlaylistsBackupInfo = playlistsBackupInfo,
                PracticeChartsBackupInfo = practiceChartsBackupInfo
            };
        }
    }
}
