// Stand-in for the app's REST servers (stubs/WelrazoServer): the one store of what the server
// stand-in is sent, kept in memory and, when a folder is given, in one JSON file there.
using System;
using System.Collections.Generic;
using System.IO;
using ApiClient.DTO.AdsConfiguration;
using ApiClient.DTO.Exceptions;
using ApiClient.DTO.PromoCodes;
using ApiClient.DTO.Telemetry;
using ApiClient.DTO.WelrazoCloudBackups;
using ApiClient.DTO.WelrazoLoops.Telemetry;
using Newtonsoft.Json;

namespace WelrazoServer
{
    /// <summary>
    /// Everything the server stand-in keeps. Ad configurations, promo codes and reward prices are
    /// read from the store file (edit it to add some); the rest is what clients send.
    /// </summary>
    public class ServerState
    {
        /// <summary>
        /// Cloud data per user; the key is the bearer token, which names the user.
        /// </summary>
        public Dictionary<string, CloudUser> Users { get; set; } = new Dictionary<string, CloudUser>();

        public List<AdConfigurationDTO> AdConfigurations { get; set; } = new List<AdConfigurationDTO>();

        /// <summary>
        /// How many ads have been ordered; the next order gets the configuration at this count
        /// modulo their number.
        /// </summary>
        public int AdOrdersCount { get; set; }

        public Dictionary<Guid, int> AdDisplaysCount { get; set; } = new Dictionary<Guid, int>();

        public Dictionary<Guid, int> AdClicksCount { get; set; } = new Dictionary<Guid, int>();

        public List<RuntimeExceptionEntryDTO> RuntimeExceptions { get; set; } = new List<RuntimeExceptionEntryDTO>();

        public List<PromoCodeValueInfoDTO> PromoCodes { get; set; } = new List<PromoCodeValueInfoDTO>();

        public List<PromoCodeRedemption> PromoCodeRedemptions { get; set; } = new List<PromoCodeRedemption>();

        public List<InAppPurchaseEventDTO> InAppPurchaseEvents { get; set; } = new List<InAppPurchaseEventDTO>();

        public List<LoopInteractionEventDTO> LoopInteractionEvents { get; set; } = new List<LoopInteractionEventDTO>();

        /// <summary>
        /// Points each achievement reward costs (cp/eligibility/{key}), as the app's
        /// AchievementRewarder prices them.
        /// </summary>
        public Dictionary<string, int> RewardPrices { get; set; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["AD010"] = 350,
            ["AD030"] = 900,
            ["AD100"] = 2500
        };
    }


    public class CloudUser
    {
        public WelrazoPlaylistsDTO Backup { get; set; }

        /// <summary>
        /// 0 until the first backup; each upload adds one.
        /// </summary>
        public int BackupVersion { get; set; }

        public DateTime? BackupDate { get; set; }

        /// <summary>
        /// One entry per EntryPeriodDate; uploads add their seconds to it.
        /// </summary>
        public List<PracticeChartsEntryDTO> PracticeChartsEntries { get; set; } = new List<PracticeChartsEntryDTO>();

        public DateTime? PracticeChartsDate { get; set; }

        public List<AchievementEntryDTO> Achievements { get; set; } = new List<AchievementEntryDTO>();

        public DateTime? AchievementsDate { get; set; }

        public int WelrazoPoints { get; set; }

        public List<Guid> OwnedLoopIds { get; set; } = new List<Guid>();
    }


    public class PromoCodeRedemption
    {
        public Guid PromoCodeId { get; set; }

        public Guid ApiClientId { get; set; }

        public DateTime Date { get; set; }
    }


    /// <summary>
    /// Holds the <see cref="ServerState"/>; every change runs under one lock and then rewrites
    /// the store file, if there is one.
    /// </summary>
    public class ServerStore
    {
        #region fields

        readonly object _lock = new object();

        readonly string _filePath;

        readonly ServerState _state;

        #endregion


        #region construction

        /// <summary>
        /// With a folder, the state is read from its store.json (created on first start, so it can
        /// be edited to hold promo codes and ad configurations); without one, it lives in memory.
        /// </summary>
        public ServerStore(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                _state = new ServerState();
                return;
            }

            Directory.CreateDirectory(folder);
            _filePath = Path.Combine(folder, "store.json");
            _state = File.Exists(_filePath)
                ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(_filePath)) ?? new ServerState()
                : new ServerState();
            Save();
        }

        #endregion


        #region access

        public T Read<T>(Func<ServerState, T> reading)
        {
            lock (_lock)
            {
                return reading(_state);
            }
        }

        public T Change<T>(Func<ServerState, T> changing)
        {
            lock (_lock)
            {
                T result = changing(_state);
                Save();
                return result;
            }
        }

        public void Change(Action<ServerState> changing)
        {
            Change(state =>
            {
                changing(state);
                return true;
            });
        }

        /// <summary>
        /// The user's cloud data, or an empty one (not stored) for a user the store does not hold.
        /// </summary>
        public static CloudUser FindUser(ServerState state, string userId)
        {
            return state.Users.TryGetValue(userId, out CloudUser user) ? user : new CloudUser();
        }

        /// <summary>
        /// The user's cloud data, created empty on first use.
        /// </summary>
        public static CloudUser UserOf(ServerState state, string userId)
        {
            if (!state.Users.TryGetValue(userId, out CloudUser user))
            {
                user = new CloudUser();
                state.Users[userId] = user;
            }

            return user;
        }

        void Save()
        {
            if (_filePath == null)
            {
                return;
            }

            string temporaryPath = _filePath + ".tmp";
            File.WriteAllText(temporaryPath, JsonConvert.SerializeObject(_state, Formatting.Indented));
            File.Move(temporaryPath, _filePath, overwrite: true);
        }

        #endregion
    }
}
