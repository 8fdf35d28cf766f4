// Stand-in for the app's REST servers (stubs/WelrazoServer): a small ASP.NET Core server on
// 127.0.0.1 that answers every endpoint ApiClient calls, with ApiClient's own DTOs serialised by
// Newtonsoft as the client does. It stores what it is sent (ServerStore) and serves loops from a
// folder (LoopLibrary). Sign-in is a plain stand-in: any bearer token names a user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ApiClient.DTO.AdsConfiguration;
using ApiClient.DTO.AdsReporting;
using ApiClient.DTO.Authentication;
using ApiClient.DTO.Exceptions;
using ApiClient.DTO.PromoCodes;
using ApiClient.DTO.Telemetry;
using ApiClient.DTO.WelrazoCloudBackups;
using ApiClient.DTO.WelrazoCloudLoops;
using ApiClient.DTO.WelrazoLoops.Files;
using ApiClient.DTO.WelrazoLoops.Metadata;
using ApiClient.DTO.WelrazoLoops.Telemetry;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace WelrazoServer
{
    /// <summary>
    /// Every API's base URL in the app has no path of its own, so one server answers them all at
    /// the paths the managers append ("auth/mobile", "promoCodes/...", "stats/iaps", ...).
    /// Options: --urls (default http://127.0.0.1:5080), --store DIR (keeps store.json there),
    /// --loops DIR (default: the "loops" folder beside the server).
    /// </summary>
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        const string BearerPrefix = "Bearer ";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server without starting it; after StartAsync, app.Urls holds the bound
        /// address (also with "--urls http://127.0.0.1:0").
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            var store = new ServerStore(builder.Configuration["store"]);
            var library = new LoopLibrary(builder.Configuration["loops"] ?? Path.Combine(AppContext.BaseDirectory, "loops"));

            WebApplication app = builder.Build();

            app.MapPost("/auth/mobile", async (HttpRequest request) =>
            {
                Credentials credentials = await ReadJson<Credentials>(request);
                Guid userId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(credentials?.Login ?? "")));

                return Json(new AuthorizationToken { UserId = userId, Token = userId.ToString() });
            });

            // Everything else needs a bearer token.
            RouteGroupBuilder api = app.MapGroup("");
            api.AddEndpointFilter(async (context, next) =>
                UserId(context.HttpContext.Request) == null ? Results.Unauthorized() : await next(context));

            MapAds(api, store);
            MapReports(api, store);
            MapCloudBackups(api, store);
            MapCloudLoops(api, store, library);
            MapLoops(api, store, library);

            return app;
        }


        #region ads, exceptions, promo codes, telemetry

        static void MapAds(RouteGroupBuilder api, ServerStore store)
        {
            api.MapGet("/adConfigurations/{id:guid}", (Guid id) =>
                Found(store.Read(state => state.AdConfigurations.FirstOrDefault(configuration => configuration.Id == id))));

            // The ads are handed out in turn.
            api.MapPost("/adConfigurations/order", () => Found(store.Change(state =>
            {
                if (state.AdConfigurations.Count == 0)
                {
                    return null;
                }

                AdConfigurationDTO configuration = state.AdConfigurations[state.AdOrdersCount % state.AdConfigurations.Count];
                state.AdOrdersCount++;

                return new AdDisplayRequestDTO { AdConfigurationId = configuration.Id, Version = configuration.Version };
            })));

            api.MapPost("/adReports/displays", async (HttpRequest request) =>
            {
                AdDisplayDTO display = await ReadJson<AdDisplayDTO>(request);
                store.Change(state => Count(state.AdDisplaysCount, display.AdConfigurationId));

                return Results.Ok();
            });

            api.MapPost("/adReports/clicks", async (HttpRequest request) =>
            {
                AdClickDTO click = await ReadJson<AdClickDTO>(request);
                store.Change(state => Count(state.AdClicksCount, click.AdConfigurationId));

                return Results.Ok();
            });
        }

        static void MapReports(RouteGroupBuilder api, ServerStore store)
        {
            api.MapPost("/runtimeExceptions", async (HttpRequest request) =>
            {
                RuntimeExceptionEntryDTO entry = await ReadJson<RuntimeExceptionEntryDTO>(request);
                store.Change(state => state.RuntimeExceptions.Add(entry));

                return Results.Ok();
            });

            api.MapGet("/promoCodes/{id:guid}/valueInfo", (Guid id) =>
                Found(store.Read(state => state.PromoCodes.FirstOrDefault(code => code.Id == id))));

            // A code is redeemed once per app installation (ApiClientId).
            api.MapPost("/promoCodes/{id:guid}/redeem", async (Guid id, HttpRequest request) =>
            {
                RedeemPromoCodeDTO redeem = await ReadJson<RedeemPromoCodeDTO>(request);

                return store.Change<IResult>(state =>
                {
                    if (!state.PromoCodes.Any(code => code.Id == id))
                    {
                        return Results.NotFound();
                    }

                    if (state.PromoCodeRedemptions.Any(redemption => redemption.PromoCodeId == id && redemption.ApiClientId == redeem.ApiClientId))
                    {
                        return Results.Conflict();
                    }

                    state.PromoCodeRedemptions.Add(new PromoCodeRedemption { PromoCodeId = id, ApiClientId = redeem.ApiClientId, Date = DateTime.UtcNow });

                    return Results.Ok();
                });
            });

            api.MapPost("/stats/iaps", async (HttpRequest request) =>
            {
                InAppPurchaseEventDTO purchaseEvent = await ReadJson<InAppPurchaseEventDTO>(request);
                store.Change(state => state.InAppPurchaseEvents.Add(purchaseEvent));

                return Results.Ok();
            });

            api.MapPost("/iaps/events", async (HttpRequest request) =>
            {
                LoopInteractionEventDTO interactionEvent = await ReadJson<LoopInteractionEventDTO>(request);
                store.Change(state => state.LoopInteractionEvents.Add(interactionEvent));

                return Results.Ok();
            });
        }

        #endregion


        #region cloud backups

        static void MapCloudBackups(RouteGroupBuilder api, ServerStore store)
        {
            api.MapGet("/backup/currentVersion", (HttpRequest request) => Json(store.Read(state =>
            {
                CloudUser user = ServerStore.FindUser(state, UserId(request));

                return new WelrazoBackupVersionInfoDTO
                {
                    Version = user.BackupVersion,
                    CreationDate = user.BackupDate,
                    PlaylistsCount = user.Backup?.Playlists?.Count ?? 0,
                    MetronomesCount = MetronomesCount(user.Backup)
                };
            })));

            api.MapGet("/accountManagement/backupInfo", (HttpRequest request) => Json(store.Read(state =>
            {
                CloudUser user = ServerStore.FindUser(state, UserId(request));

                return new AccountBackupInfoDTO
                {
                    AchievementsBackupInfo = new AchievementsBackupInfoDTO { ModificationDate = user.AchievementsDate, SynchronizedWelrazoPoints = user.WelrazoPoints },
                    PlaylistsBackupInfo = new PlaylistsBackupInfoDTO
                    {
                        Version = user.BackupVersion,
                        ModificationDate = user.BackupDate,
                        PlaylistsCount = user.Backup?.Playlists?.Count ?? 0,
                        MetronomesCount = MetronomesCount(user.Backup)
                    },
                    PracticeChartsBackupInfo = new PracticeChartsBackupInfoDTO { ModificationDate = user.PracticeChartsDate }
                };
            })));

            api.MapDelete("/accountManagement/delete", (HttpRequest request) =>
            {
                store.Change(state => state.Users.Remove(UserId(request)));

                return Results.Ok();
            });

            api.MapPost("/backup", async (HttpRequest request) =>
            {
                WelrazoPlaylistsDTO backup = await ReadJson<WelrazoPlaylistsDTO>(request);
                store.Change(state =>
                {
                    CloudUser user = ServerStore.UserOf(state, UserId(request));
                    user.Backup = backup;
                    user.BackupVersion++;
                    user.BackupDate = DateTime.UtcNow;
                });

                return Results.Ok();
            });

            api.MapGet("/backup", (HttpRequest request) =>
                Found(store.Read(state => ServerStore.FindUser(state, UserId(request)).Backup)));

            api.MapGet("/charts/count", (HttpRequest request) => Json(store.Read(state => new PracticeChartsEntriesCountDTO
            {
                PracticeChartsEntriesCount = ServerStore.FindUser(state, UserId(request)).PracticeChartsEntries.Count
            })));

            api.MapGet("/charts/download", (HttpRequest request) => Json(store.Read(state => new PracticeChartsDTO
            {
                PracticeChartsEntries = ServerStore.FindUser(state, UserId(request)).PracticeChartsEntries
                    .OrderBy(entry => entry.EntryPeriodDate, StringComparer.Ordinal)
                    .Skip(QueryInt(request, "skip", 0))
                    .Take(QueryInt(request, "take", int.MaxValue))
                    .ToList()
            })));

            // The app uploads what it practised since its last upload, so seconds are added to
            // the entry of the same period.
            api.MapPost("/charts/upload", async (HttpRequest request) =>
            {
                PracticeChartsDTO charts = await ReadJson<PracticeChartsDTO>(request);
                store.Change(state =>
                {
                    CloudUser user = ServerStore.UserOf(state, UserId(request));
                    foreach (PracticeChartsEntryDTO entry in charts?.PracticeChartsEntries ?? new List<PracticeChartsEntryDTO>())
                    {
                        PracticeChartsEntryDTO stored = user.PracticeChartsEntries.FirstOrDefault(e => e.EntryPeriodDate == entry.EntryPeriodDate);
                        if (stored == null)
                        {
                            user.PracticeChartsEntries.Add(entry);
                            continue;
                        }

                        foreach (PropertyInfo seconds in typeof(PracticeChartsEntryDTO).GetProperties().Where(p => p.PropertyType == typeof(int)))
                        {
                            seconds.SetValue(stored, (int)seconds.GetValue(stored) + (int)seconds.GetValue(entry));
                        }
                    }

                    user.PracticeChartsDate = DateTime.UtcNow;
                });

                return Results.Ok();
            });

            api.MapGet("/cp/current", (HttpRequest request) => Json(store.Read(state => new WelrazoPointsDTO
            {
                CloudUserWelrazoPoints = ServerStore.FindUser(state, UserId(request)).WelrazoPoints
            })));

            // Points are added (negative to spend).
            api.MapPost("/cp/add", async (HttpRequest request) =>
            {
                WelrazoPointsDTO points = await ReadJson<WelrazoPointsDTO>(request);
                store.Change(state => ServerStore.UserOf(state, UserId(request)).WelrazoPoints += points.CloudUserWelrazoPoints);

                return Results.Ok();
            });

            api.MapGet("/cp/eligibility/{key}", (string key, HttpRequest request) => store.Read(state =>
            {
                if (!state.RewardPrices.TryGetValue(key, out int price))
                {
                    return Results.NotFound();
                }

                return Json(new AchievementRewardEligibilityDTO
                {
                    RewardKey = key,
                    RewardEligibility = ServerStore.FindUser(state, UserId(request)).WelrazoPoints >= price
                });
            }));

            api.MapGet("/achievements/download", (HttpRequest request) => Json(store.Read(state => new AchievementsDTO
            {
                AchievementEntries = ServerStore.FindUser(state, UserId(request)).Achievements
            })));

            // Per key, the entry with the higher ClientVersion stays (the uploaded one on a tie).
            api.MapPost("/achievements/upload", async (HttpRequest request) =>
            {
                AchievementsDTO achievements = await ReadJson<AchievementsDTO>(request);
                store.Change(state =>
                {
                    CloudUser user = ServerStore.UserOf(state, UserId(request));
                    foreach (AchievementEntryDTO entry in achievements?.AchievementEntries ?? new List<AchievementEntryDTO>())
                    {
                        int index = user.Achievements.FindIndex(e => e.Key == entry.Key);
                        if (index < 0)
                        {
                            user.Achievements.Add(entry);
                        }
                        else if (entry.ClientVersion >= user.Achievements[index].ClientVersion)
                        {
                            user.Achievements[index] = entry;
                        }
                    }

                    user.AchievementsDate = DateTime.UtcNow;
                });

                return Results.Ok();
            });
        }

        #endregion


        #region cloud loops

        static void MapCloudLoops(RouteGroupBuilder api, ServerStore store, LoopLibrary library)
        {
            api.MapGet("/welrazoLoops/ownership", (HttpRequest request) =>
                Json(store.Read(state => ServerStore.FindUser(state, UserId(request)).OwnedLoopIds.ToList())));

            // The app sends the loops it owns; the server keeps the union.
            api.MapPost("/welrazoLoops/ownership", async (HttpRequest request) =>
            {
                List<Guid> loopIds = await ReadJson<List<Guid>>(request) ?? new List<Guid>();
                store.Change(state =>
                {
                    CloudUser user = ServerStore.UserOf(state, UserId(request));
                    user.OwnedLoopIds = user.OwnedLoopIds.Union(loopIds).ToList();
                });

                return Results.Ok();
            });

            api.MapGet("/welrazoLoops/ownership/{loopId:guid}", (Guid loopId, HttpRequest request) => Json(new LoopOwnershipDTO
            {
                LoopId = loopId,
                IsOwned = store.Read(state => ServerStore.FindUser(state, UserId(request)).OwnedLoopIds.Contains(loopId))
            }));

            api.MapPost("/welrazoLoops/ownership/{loopId:guid}", (Guid loopId, HttpRequest request) =>
            {
                store.Change(state =>
                {
                    CloudUser user = ServerStore.UserOf(state, UserId(request));
                    if (!user.OwnedLoopIds.Contains(loopId))
                    {
                        user.OwnedLoopIds.Add(loopId);
                    }
                });

                return Results.Ok();
            });

            api.MapGet("/welrazoLoops/cpEligibility/{priceTier:int}", (int priceTier, HttpRequest request) =>
            {
                var tier = library.PriceTiers.FirstOrDefault(t => t.PriceTier == priceTier);
                if (tier == null)
                {
                    return Results.NotFound();
                }

                int points = store.Read(state => ServerStore.FindUser(state, UserId(request)).WelrazoPoints);

                return Json(new PriceTierEligibilityDTO { PriceTier = tier.PriceTier, IsUserEligible = points >= tier.WelrazoPointsPrice });
            });
        }

        #endregion


        #region loops

        static void MapLoops(RouteGroupBuilder api, ServerStore store, LoopLibrary library)
        {
            // Tag names are served as the metadata gives them, whatever the language asked for.
            api.MapGet("/metadata/tags", () => Json(library.Tags));

            // Without skip or take the first ten are sent.
            api.MapGet("/metadata/loops", (HttpRequest request) =>
            {
                var tagIds = new List<Guid>();
                foreach (string tag in request.Query["tags"])
                {
                    if (!Guid.TryParse(tag, out Guid tagId))
                    {
                        return Results.BadRequest();
                    }

                    tagIds.Add(tagId);
                }

                string lang = request.Query["lang"];
                List<LoopEntry> loops = library.Find(request.Query["name"], tagIds, QueryInt(request, "skip", 0), QueryInt(request, "take", 10));

                return Json(loops.Select(loop => LoopLibrary.HeaderOf(loop.Details, lang)).ToList());
            });

            api.MapGet("/metadata/loops/{id:guid}", (Guid id) =>
                Found(library.Loops.FirstOrDefault(loop => loop.Details.Id == id)?.Details));

            api.MapGet("/metadata/loops/id/{shareId}", (string shareId) =>
            {
                LoopDetailsDTO details = library.Loops.FirstOrDefault(loop => loop.Details.ShareId == shareId)?.Details;

                return Found(details == null ? null : new LoopIdInfoDTO { Id = details.Id, ShareId = details.ShareId });
            });

            api.MapGet("/config/priceTiers", () => Json(library.PriceTiers));

            api.MapGet("/binaries/{fileId:guid}/info", (Guid fileId) =>
            {
                LoopEntry loop = library.FindByBinaryFileId(fileId);

                return Found(loop == null ? null : new BinaryInfoDTO
                {
                    FileId = fileId,
                    Extension = Path.GetExtension(loop.AudioFilePath),
                    SizeInBytes = new FileInfo(loop.AudioFilePath).Length
                });
            });

            // Past the end of the file the chunk is empty.
            api.MapGet("/binaries/{fileId:guid}/read", async (Guid fileId, HttpRequest request) =>
            {
                LoopEntry loop = library.FindByBinaryFileId(fileId);
                if (loop == null)
                {
                    return Results.NotFound();
                }

                long offset = long.TryParse(request.Query["readingoffset"], out long o) ? o : -1;
                int count = QueryInt(request, "count", -1);
                if (offset < 0 || count < 0)
                {
                    return Results.BadRequest();
                }

                using FileStream file = File.OpenRead(loop.AudioFilePath);
                var chunk = new byte[(int)Math.Max(0, Math.Min(count, file.Length - offset))];
                file.Position = Math.Min(offset, file.Length);
                await file.ReadExactlyAsync(chunk);

                return Json(new BinaryChunkDTO { DataChunk = chunk });
            });
        }

        #endregion


        #region helpers

        /// <summary>
        /// The bearer token, which is the user's id; null without one.
        /// </summary>
        static string UserId(HttpRequest request)
        {
            string authorization = request.Headers.Authorization;
            if (authorization == null || !authorization.StartsWith(BearerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string token = authorization.Substring(BearerPrefix.Length).Trim();

            return token.Length == 0 ? null : token;
        }

        static async Task<T> ReadJson<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);

            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json");
        }

        static IResult Found(object value)
        {
            return value == null ? Results.NotFound() : Json(value);
        }

        static int QueryInt(HttpRequest request, string name, int fallback)
        {
            return int.TryParse(request.Query[name], out int value) ? value : fallback;
        }

        static void Count(Dictionary<Guid, int> counts, Guid id)
        {
            counts[id] = counts.GetValueOrDefault(id) + 1;
        }

        static int MetronomesCount(WelrazoPlaylistsDTO backup)
        {
            return backup?.Playlists?.Sum(playlist => playlist.Metronomes?.Count ?? 0) ?? 0;
        }

        #endregion
    }
}
