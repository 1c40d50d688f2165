namespace QuareLia.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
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
            this.client.BaseAddress = AppCore.Server.RootUri;
        }

        public void Dispose()
        {
            AppCore.Shutdown();
            File.Delete(FileAppSettings.SettingsFilePath);
        }

        [Fact]
        public async Task ServesFilesOfUifUntilShutdown()
        {
            var folder = CommonUtils.CombineProgramFolder("UIF");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "served-by-test.txt"), "served");

            Assert.Equal("served", await this.client.GetStringAsync("served-by-test.txt"));
            Assert.Equal(HttpStatusCode.NotFound, (await this.client.GetAsync("missing.txt")).StatusCode);

            AppCore.Shutdown();
            await Assert.ThrowsAsync<HttpRequestException>(() => this.client.GetAsync("served-by-test.txt"));
            AppCore.Startup();
        }
    }
}
