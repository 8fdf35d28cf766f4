using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ApiClient;
using ApiClient.Abstractions;
using ApiClient.DTO.Authentication;
using ApiClient.DTO.WelrazoCloudBackups;
using ApiClient.DTO.WelrazoLoops.Metadata;
using ApiClient.Models;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// Runs alone: HttpServiceTests sets WELRAZO_SERVER_URL for a moment, which would send these
    /// managers' requests elsewhere.
    /// </summary>
    [CollectionDefinition(nameof(WelrazoServerTests), DisableParallelization = true)]
    public class WelrazoServerTestsCollection
    {
    }


    /// <summary>
    /// 001's own managers against the server stand-in (stubs/WelrazoServer) run in-process on a
    /// free 127.0.0.1 port, with its shipped test loop.
    /// </summary>
    [Collection(nameof(WelrazoServerTests))]
    public class WelrazoServerTests
    {
        static readonly Guid ClickTagId = Guid.Parse("c6818af3-af12-4c3c-a001-6d0ecf674ee6");

        static async Task<WebApplication> StartServer()
        {
            WebApplication server = WelrazoServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();

            return server;
        }


        [Fact]
        public async Task BackupIsKeptPerUserAndGoesWithTheAccount()
        {
            await using WebApplication server = await StartServer();
            IWelrazoCloudApiBackupRequestsManager backups = WelrazoCloudApiClient.GetBackupsManager(server.Urls.First(), true);
            var uploaded = new WelrazoPlaylistsDTO
            {
                Playlists = new List<PlaylistDTO>
                {
                    new PlaylistDTO { Name = "Warm-up", Metronomes = new List<MetronomeDTO> { new MetronomeDTO { Name = "Slow", PositionOnPlaylist = 0 } } }
                }
            };

            Assert.True((await backups.PostWelrazoBackup("alice", uploaded)).IsSuccessStatusCode);

            var downloaded = await backups.GetWelrazoBackup("alice");
            Assert.Equal("Warm-up", downloaded.ResponseData.Playlists.Single().Name);
            Assert.Equal("Slow", downloaded.ResponseData.Playlists.Single().Metronomes.Single().Name);
            Assert.Equal(1, (await backups.GetWelrazoBackupVersionInfo("alice")).ResponseData.MetronomesCount);

            Assert.Null((await backups.GetWelrazoBackup("bob")).ResponseData);
            Assert.Equal(0, (await backups.GetWelrazoBackupVersionInfo("bob")).ResponseData.Version);

            Assert.True((await backups.DeleteCurrentAccount("alice")).IsSuccessStatusCode);
            Assert.Equal(0, (await backups.GetWelrazoBackupVersionInfo("alice")).ResponseData.Version);
        }

        [Fact]
        public async Task LoopsAreFilteredByTagAndReadInChunks()
        {
            await using WebApplication server = await StartServer();
            IWelrazoLoopsApiRequestsManager loops = WelrazoLoopsApiClient.GetWelrazoLoopsRequestsManager(server.Urls.First(), true);

            var tagged = await loops.GetLoopHeadersAsync(new GetLoopHeadersQueryParameters { Take = 10, Tags = new[] { ClickTagId } }, "app");
            LoopHeaderDTO header = tagged.ResponseData.Single();
            Assert.Equal("Click 120", header.Name);
            Assert.Empty((await loops.GetLoopHeadersAsync(new GetLoopHeadersQueryParameters { Tags = new[] { Guid.NewGuid() } }, "app")).ResponseData);

            Guid fileId = (await loops.GetLoopDetailsAsync(header.Id, "app")).ResponseData.BinaryFileIds[0];
            long size = (await loops.GetBinaryInfoAsync(fileId, "app")).ResponseData.SizeInBytes;
            var read = new List<byte>();
            while (read.Count < size)
            {
                read.AddRange((await loops.GetBinaryDataChunkAsync(fileId, read.Count, 3000, "app")).ResponseData.DataChunk);
            }

            Assert.Empty((await loops.GetBinaryDataChunkAsync(fileId, size, 3000, "app")).ResponseData.DataChunk);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "loops", "click-120.mp3")), read.ToArray());
        }

        [Fact]
        public async Task NoTokenIs401AndSignInGivesOne()
        {
            await using WebApplication server = await StartServer();
            string url = server.Urls.First();
            IWelrazoCloudApiLoopsRequestsManager cloudLoops = WelrazoCloudApiClient.GetLoopsManager(url, true);

            Assert.Equal(HttpStatusCode.Unauthorized, (await cloudLoops.GetOwnedLoopIds(null)).StatusCode);

            string token = (await WelrazoLoopsApiClient.GetClientAuthenticator(url, true).GetAuthorizationToken(new Credentials("app", "secret"))).ResponseData.Token;
            Assert.False((await cloudLoops.GetWelrazoPointsPriceTierEligibility(token, 1)).ResponseData.IsUserEligible);

            await WelrazoCloudApiClient.GetBackupsManager(url, true).PostPendingSynchronizationWelrazoPoints(token, new WelrazoPointsDTO { CloudUserWelrazoPoints = 300 });
            Assert.True((await cloudLoops.GetWelrazoPointsPriceTierEligibility(token, 1)).ResponseData.IsUserEligible);
        }
    }
}
