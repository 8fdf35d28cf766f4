/*
 * Keeps an app's SQLite data for playlists, metronomes, camera settings and related records, and
 * maps rows to and from model objects. Every instance first runs the schema step, so tables exist
 * before any query on that instance. Reads either return new model lists or fill child collections
 * on a model the caller passes in. Inserts write the new row id back onto the model, and parent
 * rows must be inserted before children because each child insert reads its parent's Id. Deletes
 * and the Id > 0 guards on updates decide what changes for models that were never saved.
 */
using Welrazo.Models;
using Shared.CameraControl.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Welrazo.Database
{
    /// <summary>
    /// Data access class whose SQL runs through helpers inherited from SQLiteRepositoryBase; each
    /// method sends one or a few statements with "?" placeholders bound in argument order.
    /// </summary>
    public class DatabaseManager : SQLiteRepositoryBase
    {
        #region Constructors

        /// <summary>
        /// The schema step runs every time an instance is built; each statement in it is written so
        /// that running it again on an existing database is harmless.
        /// </summary>
        public DatabaseManager()
        {
            CreateDbIfNotExists();
        }

        #endregion


        #region Creation of database

        /// <summary>
        /// Runs the whole schema on one connection, in order: parent tables are created before the
        /// tables whose foreign keys point to them. The lengths in NVARCHAR and VARCHAR types are
        /// not enforced by SQLite, which uses them only to pick text affinity, so longer values are
        /// stored unchanged.
        /// </summary>
        private void CreateDbIfNotExists()
        {
            // The using block disposes the connection after the last statement, including when one
            // of the unguarded statements throws.
            using (var conn = PrepareConnection())
            {
                // Top of the playlist hierarchy: one Playlists row owns many Metronomes rows
                // through Metronomes.PlaylistId.
                string sql = @"CREATE TABLE IF NOT EXISTS
                            Playlists
                                     (  Id                  INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                        Name                NVARCHAR(31),
                                        TrackCount          INTEGER
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // EncryptedLoopId is not part of this CREATE; every database, new or old, gets
                // that column from the ALTER below, which therefore has to run after this
                // statement.
                sql = @"CREATE TABLE IF NOT EXISTS
                            Metronomes
                                        (  Id                  INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                           PlaylistId          INTEGER NOT NULL,
                                           Name                NVARCHAR(31),
                                           SequenceCount       INTEGER,
                                           PositionOnPlaylist  INTEGER,
                                           AudioTrackFullPath  VARCHAR(255),
                                           FOREIGN KEY(PlaylistId) REFERENCES Playlists(Id) ON DELETE CASCADE
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // On a database that already has the column, SQLite rejects this statement, so it
                // fails on every run after the first.
                sql = @"ALTER TABLE Metronomes ADD COLUMN EncryptedLoopId NVARCHAR(127)";

                // The catch takes any exception, so a failure here never stops the tables below
                // from being created.
                try
                {
                    ExecuteVoidSqlQueryWithoutFinalization(conn, sql);
                }
                catch (Exception)
                {
                    // No wrong expectations -- in case of success, we will get "duplicate column" message anyway.
                    // No use to pester the user about how an intended overwriting failed.
                }

                // Each metronome has an ordered list of sequences; SequencePosition sets their
                // order when they are read back.
                sql = @"CREATE TABLE IF NOT EXISTS
                            MetronomeSequences
                                        (  Id                  INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                           MetronomeId         INTEGER NOT NULL,
                                           Tempo               INTEGER,
                                           MeterNumerator      INTEGER,
                                           MeterDenominator    INTEGER,
                                           SequencePosition    INTEGER,
                                           LoopCount           INTEGER,
                                           BeatPattern         VARCHAR(32),
                                           FOREIGN KEY(MetronomeId) REFERENCES Metronomes(Id) ON DELETE CASCADE
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // Markers are tied to a metronome by bar number and are sorted by BarNumber when
                // read.
                sql = @"CREATE TABLE IF NOT EXISTS
                            MetronomeMarkers
                                        (  Id                  INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                           MetronomeId         INTEGER NOT NULL,
                                           BarNumber           INTEGER,
                                           Name                NVARCHAR(31),
                                           FOREIGN KEY(MetronomeId) REFERENCES Metronomes(Id) ON DELETE CASCADE
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // Meant to hold at most one settings row per metronome, but nothing in the schema
                // enforces that: MetronomeId carries no UNIQUE constraint.
                sql = @"CREATE TABLE IF NOT EXISTS
                            AudioTrackMetronomeSettings
                                        (  Id                                   INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                           MetronomeId                          INTEGER NOT NULL,
                                           IsLooped                             INTEGER,
                                           CountInBars                          INTEGER,
                                           AudioTrackFramesOffset               INTEGER,
                                           IsUsingCustomMetronomeVolume         INTEGER,
                                           IsUsingCustomMetronomeBalance        INTEGER,
                                           AudioTrackVolume                     INTEGER,
                                           MetronomeVolume                      INTEGER,
                                           AudioTrackBalance                    INTEGER,
                                           MetronomeSoundBalance                INTEGER,
                                           FOREIGN KEY(MetronomeId) REFERENCES Metronomes(Id) ON DELETE CASCADE
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // Cameras are looked up by the text SystemId, not by Id; SystemId has no UNIQUE
                // constraint, so inserting the same camera twice leaves two rows.
                sql = @"CREATE TABLE IF NOT EXISTS
                            DeviceCameras
                                     (  Id                   INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                        DevicePanelSymbol    NVARCHAR(5),
                                        DevicePanelLocalized NVARCHAR(65),
                                        SystemId             NVARCHAR(255)
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // Recording params refer to DeviceCameras.Id, which callers get through
                // SelectDeviceCameraDbId because the camera models do not carry it.
                sql = @"CREATE TABLE IF NOT EXISTS
                            CameraRecordingParams
                                     (  Id                  INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                                        DeviceCameraId      INTEGER,
                                        FrameRate           INTEGER,
                                        Width               INTEGER,
                                        Height              INTEGER,
                                        FOREIGN KEY(DeviceCameraId) REFERENCES DeviceCameras(Id) ON DELETE CASCADE
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // This table uses a text primary key supplied by the writer rather than an
                // AUTOINCREMENT id, so inserts must provide Id, AdVendorId and AdCategoryId.
                sql = @"CREATE TABLE IF NOT EXISTS
                                    RestAdConfigurations
                                     (  Id                          NVARCHAR(36) PRIMARY KEY NOT NULL,
                                        AdVendorId                  NVARCHAR(36) NOT NULL,
                                        AdCategoryId                NVARCHAR(36) NOT NULL,
                                        Version                     INTEGER,
                                        TitlesPercentsSeparated     NVARCHAR(255),
                                        TextsPercentsSeparated      NVARCHAR(1023),
                                        DisplayWeight               DECIMAL(8,5),
                                        BackgroundColorHex          NVARCHAR(8),
                                        TitleFontColorHex           NVARCHAR(8),
                                        TextFontColorHex            NVARCHAR(8),
                                        ClickUrl                    NVARCHAR(255),
                                        IconFilename                NVARCHAR(255),
                                        IconWidth                   INTEGER,
                                        IconHeight                  INTEGER
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // One row per EntryPeriodDate, enforced by the primary key. The tempo columns
                // split the range into 10-wide buckets from 30 to 389, plus a last bucket
                // Tempo_390_400 that spans 11 values; for example, a tempo of 125 falls in
                // Tempo_120_129.
                sql = @"CREATE TABLE IF NOT EXISTS
                                    PendingSynchronizationPracticeChartsEntries
                                     (  EntryPeriodDate             NVARCHAR(10) PRIMARY KEY NOT NULL,
                                        Tempo_30_39                 INTEGER,
                                        Tempo_40_49                 INTEGER,
                                        Tempo_50_59                 INTEGER,
                                        Tempo_60_69                 INTEGER,
                                        Tempo_70_79                 INTEGER,
                                        Tempo_80_89                 INTEGER,
                                        Tempo_90_99                 INTEGER,
                                        Tempo_100_109               INTEGER,
                                        Tempo_110_119               INTEGER,
                                        Tempo_120_129               INTEGER,
                                        Tempo_130_139               INTEGER,
                                        Tempo_140_149               INTEGER,
                                        Tempo_150_159               INTEGER,
                                        Tempo_160_169               INTEGER,
                                        Tempo_170_179               INTEGER,
                                        Tempo_180_189               INTEGER,
                                        Tempo_190_199               INTEGER,
                                        Tempo_200_209               INTEGER,
                                        Tempo_210_219               INTEGER,
                                        Tempo_220_229               INTEGER,
                                        Tempo_230_239               INTEGER,
                                        Tempo_240_249               INTEGER,
                                        Tempo_250_259               INTEGER,
                                        Tempo_260_269               INTEGER,
                                        Tempo_270_279               INTEGER,
                                        Tempo_280_289               INTEGER,
                                        Tempo_290_299               INTEGER,
                                        Tempo_300_309               INTEGER,
                                        Tempo_310_319               INTEGER,
                                        Tempo_320_329               INTEGER,
                                        Tempo_330_339               INTEGER,
                                        Tempo_340_349               INTEGER,
                                        Tempo_350_359               INTEGER,
                                        Tempo_360_369               INTEGER,
                                        Tempo_370_379               INTEGER,
                                        Tempo_380_389               INTEGER,
                                        Tempo_390_400               INTEGER,
                                        AudioTrack                  INTEGER
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // Same column layout as the pending table above, so a row can move between the two
                // tables column for column.
                sql = @"CREATE TABLE IF NOT EXISTS
                                    WelrazoCloudSynchronizedPracticeChartsEntries
                                     (  EntryPeriodDate             NVARCHAR(10) PRIMARY KEY NOT NULL,
                                        Tempo_30_39                 INTEGER,
                                        Tempo_40_49                 INTEGER,
                                        Tempo_50_59                 INTEGER,
                                        Tempo_60_69                 INTEGER,
                                        Tempo_70_79                 INTEGER,
                                        Tempo_80_89                 INTEGER,
                                        Tempo_90_99                 INTEGER,
                                        Tempo_100_109               INTEGER,
                                        Tempo_110_119               INTEGER,
                                        Tempo_120_129               INTEGER,
                                        Tempo_130_139               INTEGER,
                                        Tempo_140_149               INTEGER,
                                        Tempo_150_159               INTEGER,
                                        Tempo_160_169               INTEGER,
                                        Tempo_170_179               INTEGER,
                                        Tempo_180_189               INTEGER,
                                        Tempo_190_199               INTEGER,
                                        Tempo_200_209               INTEGER,
                                        Tempo_210_219               INTEGER,
                                        Tempo_220_229               INTEGER,
                                        Tempo_230_239               INTEGER,
                                        Tempo_240_249               INTEGER,
                                        Tempo_250_259               INTEGER,
                                        Tempo_260_269               INTEGER,
                                        Tempo_270_279               INTEGER,
                                        Tempo_280_289               INTEGER,
                                        Tempo_290_299               INTEGER,
                                        Tempo_300_309               INTEGER,
                                        Tempo_310_319               INTEGER,
                                        Tempo_320_329               INTEGER,
                                        Tempo_330_339               INTEGER,
                                        Tempo_340_349               INTEGER,
                                        Tempo_350_359               INTEGER,
                                        Tempo_360_369               INTEGER,
                                        Tempo_370_379               INTEGER,
                                        Tempo_380_389               INTEGER,
                                        Tempo_390_400               INTEGER,
                                        AudioTrack                  INTEGER
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // Keyed by a text Key of up to four characters; the period dates here are declared
                // NVARCHAR(8), unlike the NVARCHAR(10) EntryPeriodDate keys of the chart tables.
                sql = @"CREATE TABLE IF NOT EXISTS
                                    AchievementEntries
                                     (  Key                         NVARCHAR(4) PRIMARY KEY NOT NULL,
                                        LastUpdatePeriodDate        NVARCHAR(8),
                                        LastAchievedPeriodDate      NVARCHAR(8),
                                        AchievingProgressValue      INTEGER,
                                        CurrentLevel                INTEGER,
                                        PendingClaimCount           INTEGER,
                                        Version                     INTEGER
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);

                // EncryptedLoopId is the key here and has the same NVARCHAR(127) type as the
                // column added to Metronomes, so the two can be matched by value.
                sql = @"CREATE TABLE IF NOT EXISTS
                                    PracticeLoopsPurchases
                                     (  EncryptedLoopId                 NVARCHAR(127) PRIMARY KEY NOT NULL,
                                        LoopOwnershipStatus             INTEGER,
                                        PendingStorePurchaseToken       NVARCHAR(255),
                                        PendingAdFreeTimeBonusSeconds   INTEGER
                                      );";

                ExecuteVoidSqlQueryWithoutFinalization(conn, sql);
            }
        }

        #endregion


        #region Selects from database

        /// <summary>
        /// Returns all playlists sorted in memory by Name and not by SQL.
        /// </summary>
        public List<PlaylistModel> SelectPlaylists()
        {
            string sql = @"select Id, Name, TrackCount
                           from playlists";

            // OrderBy is stable and uses the default string comparer, so playlists "b", "A", "a"
            // come back in the comparer's culture-aware order, and equal names keep their query
            // order.
            return ExecuteSqlQuery<PlaylistModel>(sql).OrderBy(t => t.Name).ToList();
        }

        /// <summary>
        /// Returns null when no row has this id, because FirstOrDefault on an empty list yields the
        /// default for a reference type.
        /// </summary>
        public PlaylistModel SelectPlaylist(int playlistId)
        {
            string sql = @"select Id, Name, TrackCount
                           from Playlists
                           where Id = ?";

            return ExecuteSqlQuery<PlaylistModel>(sql, playlistId).FirstOrDefault();
        }

        /// <summary>
        /// Returns every metronome in every playlist, in whatever order SQLite produces, with no
        /// child sequences, markers or settings loaded.
        /// </summary>
        public List<MetronomeModel> SelectAllMetronomes()
        {
            string sql = @"select Id, PlaylistId, Name, AudioTrackFullPath, SequenceCount, PositionOnPlaylist, EncryptedLoopId
                           from Metronomes";

            return ExecuteSqlQuery<MetronomeModel>(sql);
        }

        /// <summary>
        /// Returns up to topCount metronomes with the lowest Ids. For Ids 1, 4, 7 and 9 and
        /// topCount 3, it returns 1, 4 and 7; with 0 it returns an empty list, and in SQLite a
        /// negative LIMIT means no limit, so every row comes back.
        /// </summary>
        public List<MetronomeModel> SelectFirstTopMetronomes(int topCount)
        {
            string sql = @"select Id, PlaylistId, Name, AudioTrackFullPath, SequenceCount, PositionOnPlaylist, EncryptedLoopId
                           from Metronomes
                           order by Id
                           limit ?";

            return ExecuteSqlQuery<MetronomeModel>(sql, topCount);
        }

        /// <summary>
        /// Fills playlist.Metronomes instead of returning a list, replacing whatever the collection
        /// held before. An empty result gives an empty list, not null.
        /// </summary>
        public void SelectPlaylistMetronomes(PlaylistModel playlist)
        {
            string sql = @"select Id, PlaylistId, Name, AudioTrackFullPath, SequenceCount, PositionOnPlaylist, EncryptedLoopId
                           from Metronomes
                           where PlaylistId = ?";

            var metronomes = ExecuteSqlQuery<MetronomeModel>(sql, playlist.Id);

            // Sorting by PositionOnPlaylist restores the order the metronomes were saved in; ties
            // keep query order because OrderBy is stable.
            playlist.Metronomes = metronomes.OrderBy(t => t.PositionOnPlaylist).ToList();
        }

        /// <summary>
        /// Returns all sequences of all metronomes, unsorted and not grouped.
        /// </summary>
        public List<MetronomeSequenceModel> SelectAllMetronomeSequences()
        {
            string sql = @"select Id, MetronomeId, Tempo, MeterNumerator, MeterDenominator, BeatPattern, SequencePosition, LoopCount
                           from MetronomeSequences";

            return ExecuteSqlQuery<MetronomeSequenceModel>(sql);
        }

        /// <summary>
        /// Replaces metronome.MetronomeSequences with the stored rows for metronome.Id, sorted by
        /// SequencePosition, so the model's Id must already be set.
        /// </summary>
        public void SelectMetronomeSequences(MetronomeModel metronome)
        {
            string sql = @"select Id, MetronomeId, Tempo, MeterNumerator, MeterDenominator, BeatPattern, SequencePosition, LoopCount
                           from MetronomeSequences
                           where MetronomeId = ?";

            var metronomeSequences = ExecuteSqlQuery<MetronomeSequenceModel>(sql, metronome.Id);

            metronome.MetronomeSequences = metronomeSequences.OrderBy(t => t.SequencePosition).ToList();
        }

        public MetronomeSequenceModel SelectMetronomeSequence(int id)
        {
            string sql = @"select Id, MetronomeId, Tempo, MeterNumerator, MeterDenominator, BeatPattern, SequencePosition, LoopCount
                           from MetronomeSequences
                           where Id = ?";

            // Null when the id is not found.
            return ExecuteSqlQuery<MetronomeSequenceModel>(sql, id).FirstOrDefault();
        }

        /// <summary>
        /// Replaces metronome.MetronomeMarkers with the stored markers sorted by BarNumber; markers
        /// on the same bar keep query order.
        /// </summary>
        public void SelectMetronomeMarkers(MetronomeModel metronome)
        {
            string sql = @"select Id, MetronomeId, BarNumber, Name
                           from MetronomeMarkers
                           where MetronomeId = ?";

            var metronomeMarkers = ExecuteSqlQuery<MetronomeMarkerModel>(sql, metronome.Id);

            metronome.MetronomeMarkers = metronomeMarkers.OrderBy(t => t.BarNumber).ToList();
        }

        public MetronomeMarkerModel SelectMetronomeMarker(int id)
        {
            string sql = @"select Id, MetronomeId, BarNumber, Name
                           from MetronomeMarkers
                           where Id = ?";

            return ExecuteSqlQuery<MetronomeMarkerModel>(sql, id).FirstOrDefault();
        }

        /// <summary>
        /// Sets metronome.AudioTrackMetronomeSettings to the first matching row, or to null when
        /// there is none. Without an ORDER BY, SQLite decides which row comes first if several rows
        /// share the MetronomeId.
        /// </summary>
        public void SelectAudioTrackMetronomeSettings(MetronomeModel metronome)
        {
            string sql = @"select Id, MetronomeId, IsLooped, CountInBars, AudioTrackFramesOffset, IsUsingCustomMetronomeVolume, IsUsingCustomMetronomeBalance, AudioTrackVolume, MetronomeVolume, AudioTrackBalance, MetronomeSoundBalance
                           from AudioTrackMetronomeSettings
                           where MetronomeId = ?";

            var audioTrackMetronomeSettings = ExecuteSqlQuery<AudioTrackMetronomeSettingsModel>(sql, metronome.Id);

            metronome.AudioTrackMetronomeSettings = audioTrackMetronomeSettings.FirstOrDefault();
        }

        /// <summary>
        /// Lookup by the settings row's own Id;
        /// InsertOrUpdateAudioTrackMetronomeSettingsToMetronome uses it to choose between update
        /// and insert, and Id 0 never matches because AUTOINCREMENT ids start at 1.
        /// </summary>
        public AudioTrackMetronomeSettingsModel SelectAudioTrackMetronomeSettings(int id)
        {
            string sql = @"select Id, MetronomeId, IsLooped, CountInBars, AudioTrackFramesOffset, IsUsingCustomMetronomeVolume, IsUsingCustomMetronomeBalance, AudioTrackVolume, MetronomeVolume, AudioTrackBalance, MetronomeSoundBalance
                           from AudioTrackMetronomeSettings
                           where Id = ?";

            return ExecuteSqlQuery<AudioTrackMetronomeSettingsModel>(sql, id).FirstOrDefault();
        }
        #endregion


        #region Inserts to database

        /// <summary>
        /// Saves a new playlist and, through InsertMetronomeToPlaylist, every metronome under it
        /// with its children. playlist.Metronomes must not be null, since foreach on null throws.
        /// </summary>
        public void InsertPlaylistWithMetronomes(PlaylistModel playlist)
        {
            string sql =
                @"insert into playlists(Name, TrackCount)
                               values(?, ?)";

            int lastInsertedRowId;
            // The out value becomes playlist.Id; this has to happen before the loop, because each
            // metronome insert binds playlist.Id as its PlaylistId.
            ExecuteVoidSqlQueryWithLastInsertedRowId(out lastInsertedRowId, sql, playlist.Name, playlist.TrackCount);
            playlist.Id = lastInsertedRowId;

            foreach (var metronome in playlist.Metronomes)
            {
                InsertMetronomeToPlaylist(metronome, playlist);
            }
        }

        /// <summary>
        /// Inserts one metronome under an already saved playlist and then its children, using the
        /// same parent-first order as the playlist insert.
        /// </summary>
        public void InsertMetronomeToPlaylist(MetronomeModel metronome, PlaylistModel playlist)
        {
            string sql =
                @"insert into Metronomes(PlaylistId, Name, AudioTrackFullPath, SequenceCount, PositionOnPlaylist, EncryptedLoopId)
                           values(?, ?, ?, ?, ?, ?)";

            int lastInsertedRowId;
            // EncryptedLoopId is written here and by UpdateMetronome, and both depend on the
            // column the schema step adds with ALTER TABLE.
            ExecuteVoidSqlQueryWithLastInsertedRowId(out lastInsertedRowId, sql, playlist.Id, metronome.Name, metronome.AudioTrackFullPath,
                metronome.SequenceCount, metronome.PositionOnPlaylist, metronome.EncryptedLoopId);

            // Both ids are set on the model before the children are inserted, because each child
            // insert binds metronome.Id as its MetronomeId.
            metronome.Id = lastInsertedRowId;
            metronome.PlaylistId = playlist.Id;

            // MetronomeSequences has no null check, so it must be at least an empty list; markers
            // and settings below may be null and are then skipped.
            foreach (var sequence in metronome.MetronomeSequences)
            {
                InsertMetronomeSequenceToMetronome(sequence, metronome);
            }

            if (metronome.MetronomeMarkers != null)
            {
                foreach (var marker in metronome.MetronomeMarkers)
                {
                    InsertMetronomeMarkerToMetronome(marker, metronome);
                }
            }

            // Goes through the insert-or-update path. If the settings object still carries the Id
            // of an existing row, such as one copied from another metronome, that row is updated
            // and repointed to this metronome rather than a new row being added.
            if (metronome.AudioTrackMetronomeSettings != null)
            {
                InsertOrUpdateAudioTrackMetronomeSettingsToMetronome(metronome.AudioTrackMetronomeSettings, metronome);
            }
        }

        /// <summary>
        /// Adds one sequence under a saved metronome and stores the new row id on the sequence, so
        /// later UpdateMetronomeSequence calls pass their Id &gt; 0 guard.
        /// </summary>
        public void InsertMetronomeSequenceToMetronome(MetronomeSequenceModel sequence, MetronomeModel metronome)
        {
            string sql =
                @"insert into MetronomeSequences(MetronomeId, Tempo, MeterNumerator, MeterDenominator, BeatPattern, SequencePosition, LoopCount)
                           values(?, ?, ?, ?, ?, ?, ?)";

            int lastInsertedRowId;
            ExecuteVoidSqlQueryWithLastInsertedRowId(out lastInsertedRowId, sql, metronome.Id, sequence.Tempo, sequence.MeterNumerator, sequence.MeterDenominator, sequence.BeatPattern, sequence.SequencePosition,
                sequence.LoopCount);

            sequence.Id = lastInsertedRowId;
        }

        /// <summary>
        /// Adds one marker under a saved metronome and writes its new id back onto the marker.
        /// </summary>
        public void InsertMetronomeMarkerToMetronome(MetronomeMarkerModel marker, MetronomeModel metronome)
        {
            string sql =
                @"insert into MetronomeMarkers(MetronomeId, BarNumber, Name)
                           values(?, ?, ?)";

            int lastInsertedRowId;
            ExecuteVoidSqlQueryWithLastInsertedRowId(out lastInsertedRowId, sql, metronome.Id, marker.BarNumber, marker.Name);

            marker.Id = lastInsertedRowId;
        }
        #endregion


        #region Updates of database


        /// <summary>
        /// Only rows that were saved before are updated: a model whose Id is still 0 is skipped
        /// without error, and nothing is inserted.
        /// </summary>
        public void UpdatePlaylist(PlaylistModel playlist)
        {
            if (playlist.Id > 0)
            {
                string sql =
                    @"update playlists
                        set Name = ?, TrackCount = ?
                        where id = ?";

                ExecuteVoidSqlQuery(sql, playlist.Name, playlist.TrackCount, playlist.Id);
            }
        }

        /// <summary>
        /// PlaylistId is not in the SET list, so this call cannot move a metronome to another
        /// playlist; only its own columns change.
        /// </summary>
        public void UpdateMetronome(MetronomeModel metronome)
        {
            if (metronome.Id > 0)
            {
                string sql =
                    @"update metronomes
                        set Name = ?, AudioTrackFullPath = ?, SequenceCount = ?, PositionOnPlaylist = ?, EncryptedLoopId = ?
                        where id = ?";

                ExecuteVoidSqlQuery(sql, metronome.Name, metronome.AudioTrackFullPath, metronome.SequenceCount, metronome.PositionOnPlaylist, metronome.EncryptedLoopId, metronome.Id);
            }
        }

        /// <summary>
        /// Same Id &gt; 0 rule as the other updates; MetronomeId is not changed, so the sequence
        /// stays with its metronome.
        /// </summary>
        public void UpdateMetronomeSequence(MetronomeSequenceModel sequence)
        {
            if (sequence.Id > 0)
            {
                string sql =
                    @"update MetronomeSequences
                               set Tempo = ?, MeterNumerator = ?, MeterDenominator = ?, BeatPattern = ?, SequencePosition = ?, LoopCount = ?
                               where Id = ?";

                ExecuteVoidSqlQuery(sql, sequence.Tempo, sequence.MeterNumerator, sequence.MeterDenominator, sequence.BeatPattern, sequence.SequencePosition, sequence.LoopCount, sequence.Id);
            }
        }

        /// <summary>
        /// Updates a marker's bar and name in place; a marker whose Id is still 0 is skipped.
        /// </summary>
        public void UpdateMetronomeMarker(MetronomeMarkerModel marker)
        {
            if (marker.Id > 0)
            {
                string sql =
                    @"update MetronomeMarkers
                               set BarNumber = ?, Name = ?
                               where Id = ?";

                ExecuteVoidSqlQuery(sql, marker.BarNumber, marker.Name, marker.Id);
            }
        }

        /// <summary>
        /// Decides between update and insert by checking whether a settings row with the known Id
        /// still exists in the table.
        /// </summary>
        public void InsertOrUpdateAudioTrackMetronomeSettingsToMetronome(AudioTrackMetronomeSettingsModel audioTrackMetronomeSettings, MetronomeModel metronome)
        {
            string sql;

            // The check uses the Id of the settings attached to metronome, while the update
            // targets audioTrackMetronomeSettings.Id; the two agree when the argument is
            // metronome.AudioTrackMetronomeSettings itself, as in InsertMetronomeToPlaylist. A
            // null settings object or Id 0 looks up Id 0, finds nothing and takes the insert
            // branch.
            if (SelectAudioTrackMetronomeSettings(metronome.AudioTrackMetronomeSettings?.Id ?? 0) != null)
            {
                sql =
                    @"update AudioTrackMetronomeSettings
                               set MetronomeId = ?, IsLooped = ?, CountInBars = ?, AudioTrackFramesOffset = ?, IsUsingCustomMetronomeVolume = ?, IsUsingCustomMetronomeBalance = ?, AudioTrackVolume = ?, MetronomeVolume = ?,
                                   AudioTrackBalance = ?, MetronomeSoundBalance = ?
                               where id = ?";

                // MetronomeId is rewritten too, so the row always ends up pointing to the
                // metronome passed in.
                ExecuteVoidSqlQuery(sql, metronome.Id, audioTrackMetronomeSettings.IsLooped, audioTrackMetronomeSettings.CountInBars, audioTrackMetronomeSettings.AudioTrackFramesOffset,
                    audioTrackMetronomeSettings.IsUsingCustomMetronomeVolume, audioTrackMetronomeSettings.IsUsingCustomMetronomeBalance, audioTrackMetronomeSettings.AudioTrackVolume, audioTrackMetronomeSettings.MetronomeVolume,
                    audioTrackMetronomeSettings.AudioTrackBalance, audioTrackMetronomeSettings.MetronomeSoundBalance, audioTrackMetronomeSettings.Id);
            }
            else
            {
                // The new row's id is read back into audioTrackMetronomeSettings.Id, so later
                // saves update this row.
                sql =
                    @"insert into AudioTrackMetronomeSettings(MetronomeId, IsLooped, CountInBars, AudioTrackFramesOffset, IsUsingCustomMetronomeVolume, IsUsingCustomMetronomeBalance, AudioTrackVolume, MetronomeVolume,
                                                                       AudioTrackBalance, MetronomeSoundBalance)
                               values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

                int lastInsertedRowId;
                ExecuteVoidSqlQueryWithLastInsertedRowId(out lastInsertedRowId, sql, metronome.Id, audioTrackMetronomeSettings.IsLooped, audioTrackMetronomeSettings.CountInBars, audioTrackMetronomeSettings.AudioTrackFramesOffset,
                    audioTrackMetronomeSettings.IsUsingCustomMetronomeVolume, audioTrackMetronomeSettings.IsUsingCustomMetronomeBalance, audioTrackMetronomeSettings.AudioTrackVolume, audioTrackMetronomeSettings.MetronomeVolume,
                    audioTrackMetronomeSettings.AudioTrackBalance, audioTrackMetronomeSettings.MetronomeSoundBalance);

                audioTrackMetronomeSettings.Id = lastInsertedRowId;
            }
        }
        #endregion


        #region Deletes from database

        /// <summary>
        /// Removes only the Playlists row. Its Metronomes rows, and their children, are left to the
        /// ON DELETE CASCADE declared in the schema.
        /// </summary>
        internal void DeletePlaylist(PlaylistModel playlist)
        {
            string sql =
                @"delete from Playlists
                           where id = ?";

            ExecuteVoidSqlQuery(sql, playlist.Id);
        }

        /// <summary>
        /// Child sequences and markers are deleted explicitly before the metronome, so they go
        /// whether or not the connection enforces the schema's cascade; AudioTrackMetronomeSettings
        /// rows are not touched here.
        /// </summary>
        public void DeleteMetronome(MetronomeModel metronome)
        {
            DeleteMetronomeSequences(metronome);
            DeleteMetronomeMarkers(metronome);

            string sql =
                @"delete from Metronomes
                           where id = ?";

            ExecuteVoidSqlQuery(sql, metronome.Id);
        }

        /// <summary>
        /// Clears every sequence of one metronome by MetronomeId, which is broader than
        /// DeleteMetronomeSequence's single-row delete by Id.
        /// </summary>
        private void DeleteMetronomeSequences(MetronomeModel metronome)
        {
            string sql =
                @"delete from MetronomeSequences
                           where MetronomeId = ?";

            ExecuteVoidSqlQuery(sql, metronome.Id);
        }

        /// <summary>
        /// Deletes one sequence by its own Id; the SequencePosition values of the remaining
        /// sequences are not renumbered.
        /// </summary>
        public void DeleteMetronomeSequence(MetronomeSequenceModel sequence)
        {
            string sql =
                @"delete from MetronomeSequences
                           where id = ?";

            ExecuteVoidSqlQuery(sql, sequence.Id);
        }

        private void DeleteMetronomeMarkers(MetronomeModel metronome)
        {
            string sql =
                @"delete from MetronomeMarkers
                           where MetronomeId = ?";

            ExecuteVoidSqlQuery(sql, metronome.Id);
        }

        /// <summary>
        /// Deletes one marker by its own Id; an Id of 0 matches no row.
        /// </summary>
        public void DeleteMetronomeMarker(MetronomeMarkerModel marker)
        {
            string sql =
                @"delete from MetronomeMarkers
                           where id = ?";

            ExecuteVoidSqlQuery(sql, marker.Id);
        }

        /// <summary>
        /// Removes every settings row for the metronome, but the model's
        /// AudioTrackMetronomeSettings.Id keeps its old value. The next insert-or-update then finds
        /// no row with that Id and inserts a new one.
        /// </summary>
        public void DeleteAudioTrackMetronomeSettings(MetronomeModel metronome)
        {
            string sql =
                @"delete from AudioTrackMetronomeSettings
                           where MetronomeId = ?";

            ExecuteVoidSqlQuery(sql, metronome.Id);
        }

        #endregion


        /// <summary>
        /// Maps a camera model to its DeviceCameras row Id through SystemId, because the camera
        /// selects below never read the Id column back.
        /// </summary>
        private int SelectDeviceCameraDbId(DeviceCameraModel camera)
        {
            string sql = @"select Id from DeviceCameras where SystemId = ?";

            // With duplicate SystemId rows and no ORDER BY, SQLite decides which row's Id is
            // returned.
            return ExecuteSqlScalar<int>(sql, camera.SystemId);
        }

        /// <summary>
        /// Id is not selected, so the returned models carry only SystemId and the panel texts;
        /// related params are fetched through SystemId.
        /// </summary>
        public List<DeviceCameraModel> SelectDeviceCameras()
        {
            string sql = @"select SystemId, DevicePanelSymbol, DevicePanelLocalized
                           from DeviceCameras";

            return ExecuteSqlQuery<DeviceCameraModel>(sql);
        }

        /// <summary>
        /// Async form of the same query; the caller gets the task to await.
        /// </summary>
        public Task<List<DeviceCameraModel>> SelectDeviceCamerasAsync()
        {
            string sql = @"select SystemId, DevicePanelSymbol, DevicePanelLocalized
                           from DeviceCameras";

            return ExecuteSqlQueryAsync<DeviceCameraModel>(sql);
        }

        /// <summary>
        /// Inserts cameras one at a time, awaiting each insert before starting the next, so rows go
        /// in list order. Nothing checks for existing SystemIds, so calling it twice duplicates the
        /// cameras.
        /// </summary>
        public async Task InsertDeviceCamerasAsync(List<DeviceCameraModel> cameras)
        {
            foreach (var camera in cameras)
            {
                string sql =
                    @"insert into DeviceCameras(SystemId, DevicePanelSymbol, DevicePanelLocalized)
                               values(?, ?, ?)";

                await ExecuteVoidSqlQueryAsync(sql, camera.SystemId, camera.DevicePanelSymbol, camera.DevicePanelLocalized);
            }
        }

        /// <summary>
        /// Two steps: resolve the camera's row Id by SystemId, then read the params bound to that
        /// Id.
        /// </summary>
        public List<CameraRecordingParamModel> SelectRecordingParams(DeviceCameraModel camera)
        {
            int deviceCameraDbId = SelectDeviceCameraDbId(camera);

            string sql = @"select FrameRate, Width, Height
                           from CameraRecordingParams
                           where DeviceCameraId = ?";

            return ExecuteSqlQuery<CameraRecordingParamModel>(sql, deviceCameraDbId);
        }

        public Task<List<CameraRecordingParamModel>> SelectRecordingParamsAsync(DeviceCameraModel camera)
        {
            // The Id lookup runs synchronously before the task is created; only the params query
            // itself is asynchronous.
            int deviceCameraDbId = SelectDeviceCameraDbId(camera);

            string sql = @"select FrameRate, Width, Height
                           from CameraRecordingParams
                           where DeviceCameraId = ?";

            return ExecuteSqlQueryAsync<CameraRecordingParamModel>(sql, deviceCameraDbId);
        }

        /// <summary>
        /// Needs the camera to be in DeviceCameras already, since each params row is bound to the
        /// Id found for camera.SystemId.
        /// </summary>
        public void InsertRecordingParams(DeviceCameraModel camera, List<CameraRecordingParamModel> recordingParams)
        {
            foreach (var recordingParam in recordingParams)
            {
                // The lookup runs once per item; it gives the same Id each time because camera
                // does not change inside the loop.
                int deviceCameraDbId = SelectDeviceCameraDbId(camera);

                string sql =
                    @"insert into CameraRecordingParams(DeviceCameraId, FrameRate, Width, Height)
                               values(?, ?, ?, ?)";

                ExecuteVoidSqlQuery(sql, deviceCameraDbId, recordingParam.FrameRate, recordingParam.Width, recordingParam.Height);
            }
        }

        /// <summary>
        /// Clears both camera tables; the params table is emptied explicitly, so it does not depend
        /// on the cascade from DeviceCameras.
        /// </summary>
        public void DeleteCameraRelatedData()
        {
            string sql = @"delete from DeviceCameras";

            ExecuteVoidSqlQuery(sql);

            sql = @"delete from CameraRecordingParams";

            ExecuteVoidSqlQuery(sql);
        }
    }
}
