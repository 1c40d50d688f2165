/*
 * Drives the running app over HTTP the way its page does. xunit makes a new instance for each
 * test, so the constructor's Startup and Dispose's Shutdown bracket every test. Tests that shut
 * the app down part-way start it again before returning, so Dispose's Shutdown still follows a
 * Startup.
 */
namespace QuareLia.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using QuareLia.Common;
    using QuareLia.SpeedCheck;
    using Xunit;

    /// <summary>
    /// The app's server as App starts it: AppCore.Startup(), requests to RootUri, AppCore.Shutdown().
    /// </summary>
    public class AppServerTests : IDisposable
    {
        readonly HttpClient client = new HttpClient();

        public AppServerTests()
        {
            AppCore.Startup();
        }

        public void Dispose()
        {
            AppCore.Shutdown();
            // Deleting the settings file keeps a language set by one test from reaching the next.
            File.Delete(FileAppSettings.SettingsFilePath);
        }

        /// <summary>
        /// Returns the response whatever its status, for tests that assert 404, 204 or 500;
        /// GetString instead throws HttpRequestException on a non-success status.
        /// </summary>
        Task<HttpResponseMessage> Get(string path)
        {
            return this.client.GetAsync(new Uri(AppCore.Server.RootUri, path));
        }

        Task<string> GetString(string path)
        {
            return this.client.GetStringAsync(new Uri(AppCore.Server.RootUri, path));
        }

        /// <summary>
        /// Parses whatever JSON the path returns, including a bare null, as for an unknown region.
        /// </summary>
        async Task<JToken> GetJson(string path)
        {
            return JToken.Parse(await this.GetString(path));
        }

        [Fact]
        public async Task ServesThePageOfUifUntilShutdown()
        {
            var page = File.ReadAllText(CommonUtils.CombineProgramFolder("UIF/index.html"));

            Assert.Equal(page, await this.GetString(""));
            Assert.Equal(page, await this.GetString("index.html"));
            // A path with no file behind it must give 404 rather than a body.
            Assert.Equal(HttpStatusCode.NotFound, (await this.Get("missing.html")).StatusCode);

            AppCore.Shutdown();
            // With the app shut down the request itself is expected to throw instead of returning
            // a status.
            await Assert.ThrowsAsync<HttpRequestException>(() => this.Get(""));
            AppCore.Startup();
        }

        [Fact]
        public async Task ListsRegionsAndGivesAServerOfOne()
        {
            var file = JObject.Parse(File.ReadAllText(CommonUtils.CombineProgramFolder("servers.json")));
            // The endpoint must list the region names of servers.json sorted by OrderBy's default
            // string comparison, so regions[0] is the first of them.
            var regions = file.Properties().Select(p => p.Name).OrderBy(n => n).ToArray();

            Assert.Equal(regions, (await this.GetJson("server/regions")).ToObject<string[]>());

            var server = await this.GetJson("server/details?region=" + regions[0]);
            Assert.Equal(regions[0], (string)server["Location"]);
            // The chosen server must be one entry of that region's list, matched on both Ip and
            // Port.
            Assert.Contains(file[regions[0]], s => (string)s["Ip"] == (string)server["Ip"] && (int)s["Port"] == (int)server["Port"]);

            Assert.Equal(JTokenType.Null, (await this.GetJson("server/details?region=Nowhere")).Type);
        }

        [Fact]
        public async Task KeepsTheLanguageAcrossARestart()
        {
            var set = await this.Get("settings/set-language-code?code=de");
            Assert.Equal(HttpStatusCode.NoContent, set.StatusCode);
            Assert.Equal("de", await this.GetString("settings/get-language-code"));

            AppCore.Shutdown();
            // The language must survive a restart of the app, not only live in the running
            // instance.
            AppCore.Startup();

            Assert.Equal("de", await this.GetString("settings/get-language-code"));
        }

        [Fact]
        public async Task HandsOnlyHttpLinksToTheBrowser()
        {
            // EscapeDataString keeps the nested URL's colon and slashes inside the url query
            // value; a file: link is still answered 204.
            var ignored = await this.Get("launch/url?url=" + Uri.EscapeDataString("file:///etc/passwd"));
            Assert.Equal(HttpStatusCode.NoContent, ignored.StatusCode);

            // Debian's Mono finds no way to run a browser for a URL (it never runs xdg-open), so
            // Process.Start fails here and its trace shows that the link was handed on.
            var opened = await this.Get("launch/url?url=" + Uri.EscapeDataString("https://example.com/help"));
            Assert.Contains("System.Diagnostics.Process.Start", await opened.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task WritesMessagesAndRequestPathsToTheTrace()
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                await this.Get("log?message=page%20loaded");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Trace.Listeners is shared by the whole process, so the request path and the decoded
            // message must be the only trace lines while the listener is attached.
            Assert.Equal(new[] { "log", "page loaded" }, trace.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public async Task AnswersErrorsForUnknownTestersAndRegions()
        {
            Assert.Equal(HttpStatusCode.NotFound, (await this.Get("tester/status?id=unknown")).StatusCode);
            // An unknown tester id gives 404, while a download against an unknown server name
            // gives 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await this.Get("server/download?server=Nowhere")).StatusCode);
        }
    }
}
