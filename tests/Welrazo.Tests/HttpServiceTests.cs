/*
 * Tests ApiClient's request managers over real HTTP against an HttpListener on the loopback
 * address. Exchange starts the listener on a free port and runs the call against its base URL. It
 * captures the path, Authorization header and body of the one request, answers with the given
 * status and text, and returns these together with the call's result. The tests check the joined
 * paths, bearer tokens and JSON bodies. They also check that an HTTP error, a refused connection
 * and a canceled token all come back inside the result instead of being thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiClient;
using ApiClient.DTO.Authentication;
using ApiClient.DTO.PromoCodes;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// ApiClient's own managers against a one-request HttpListener on 127.0.0.1; in the Server
    /// collection, since another class's WELRAZO_SERVER_URL would redirect them.
    /// </summary>
    [Collection("Server")]
    public class HttpServiceTests
    {
        #region helpers

        /// <summary>
        /// Binding port 0 makes the system pick a free port; the listener is stopped again so the
        /// port can be reused.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts a listener, runs <paramref name="call"/> with its base URL, answers the one request
        /// it gets with <paramref name="status"/> and <paramref name="reply"/>, and returns what was
        /// received (nulls if the call ended without reaching the listener).
        /// </summary>
        static async Task<(T Result, string Path, string Authorization, string Body)> Exchange<T>(
            int status, string reply, Func<string, Task<T>> call)
        {
            using var listener = new HttpListener();
            string baseUrl = $"http://127.0.0.1:{FreePort()}";
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();

            // The call starts before GetContextAsync, but the listener has already started, so its
            // connection waits for the context.
            Task<T> calling = call(baseUrl);
            Task<HttpListenerContext> receiving = listener.GetContextAsync();

            // A call that finishes first never reached the listener, so no request fields exist
            // and nulls are returned.
            if (await Task.WhenAny(receiving, calling) == calling)
            {
                return (await calling, null, null, null);
            }

            HttpListenerContext context = await receiving;
            // The body is read in full before the answer is written.
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            string path = context.Request.RawUrl;
            string authorization = context.Request.Headers["Authorization"];

            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            await context.Response.OutputStream.WriteAsync(bytes);
            // Closing the response sends it, which lets the awaited call complete.
            context.Response.Close();

            return (await calling, path, authorization, body);
        }

        #endregion


        [Fact]
        public async Task GetSendsBearerTokenToJoinedPathAndReadsJson()
        {
            var id = Guid.NewGuid();

            // The reply's JSON fills ResponseData, whose Value 30 and VendorName "Shop" are
            // checked below.
            var exchange = await Exchange(200, "{\"Value\":30,\"VendorName\":\"Shop\"}",
                baseUrl => RestApiClient.GetPromoCodesApiRequestsManager(baseUrl, true).GetPromoCodeValueInfo("tok", id));

            // The id is joined into the path under /promoCodes and before /valueInfo.
            Assert.Equal($"/promoCodes/{id}/valueInfo", exchange.Path);
            Assert.Equal("Bearer tok", exchange.Authorization);
            Assert.Equal(30, exchange.Result.ResponseData.Value);
            Assert.Equal("Shop", exchange.Result.ResponseData.VendorName);
        }

        [Fact]
        public async Task PostSendsJsonBodyWithoutTokenAndReadsReply()
        {
            var exchange = await Exchange(200, "{\"Token\":\"jwt\"}",
                baseUrl => RestApiClient.GetClientAuthenticator(baseUrl, true).GetAuthorizationToken(new Credentials("me", "pw")));

            Assert.Equal("/auth/mobile", exchange.Path);
            Assert.Null(exchange.Authorization);
            // The body is parsed as JSON and the password is read back from its Password field.
            Assert.Equal("pw", Newtonsoft.Json.Linq.JObject.Parse(exchange.Body)["Password"].ToString());
            Assert.Equal("jwt", exchange.Result.ResponseData.Token);
            Assert.True(exchange.Result.IsSuccessStatusCode);
        }

        [Fact]
        public async Task FailuresAreReturnedNotThrown()
        {
            // A 401 comes back as a result with its status, no data and no exception.
            var unauthorized = (await Exchange(401, "denied",
                baseUrl => RestApiClient.GetPromoCodesApiRequestsManager(baseUrl, true)
                    .PostRedeemPromoCode("old", Guid.NewGuid(), new RedeemPromoCodeDTO()))).Result;

            Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
            Assert.False(unauthorized.IsSuccessStatusCode);
            Assert.Null(unauthorized.ResponseData);
            Assert.Null(unauthorized.CallingException);

            // A free port with nothing listening, so the connection is refused.
            string nowhere = $"http://127.0.0.1:{FreePort()}";

            var refused = await RestApiClient.GetPromoCodesApiRequestsManager(nowhere, true).GetPromoCodeValueInfo("tok", Guid.NewGuid());

            Assert.NotNull(refused.CallingException);
            Assert.True(refused.HasNonOperationCanceledException);
            Assert.False(refused.IsSuccessStatusCode);
            Assert.Null(refused.ResponseData);

            // A token that is already canceled makes the call end with an
            // OperationCanceledException, which HasNonOperationCanceledException then excludes.
            var canceled = await WelrazoLoopsApiClient.GetWelrazoLoopsRequestsManager(nowhere, true)
                .GetTagsAsync(null, "tok", new CancellationToken(true));

            Assert.IsAssignableFrom<OperationCanceledException>(canceled.CallingException);
            Assert.False(canceled.HasNonOperationCanceledException);
            Assert.False(canceled.IsSuccessStatusCode);
        }
    }
}
