namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace QuareLia.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using QuareLia.Common.AppVersion;
    using Xunit;

    static class ReadConfigurationFirst
    {
        /// <summary>
        /// Under Mono, System.Web's first HttpUtility call (MvcServer parses each query with it)
        /// replaces the configuration system, and appSettings read empty from then on; so
        /// VersionUpdater reads the tests' App.config before any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Run()
        {
            RuntimeHelpers.RunClassConstructor(typeof(VersionUpdater).TypeHandle);
        }
    }

    /// <summary>
    /// VersionUpdater as the app and the updater call it, against the update server stand-in that
    /// this test starts on the Server of the tests' App.config, with releases of its own.
    /// </summary>
    public class VersionUpdaterTests : IDisposable
    {
        const int UpdateServerPort = 5081;
        readonly string releases = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process updateServer;

        public VersionUpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(this.releases, "releases"));
            this.Publish(100, "1.0.0");
            this.Publish(110, "1.1.0");
            this.updateServer = Stubs.Start(UpdateServerPort, "update_server.py", $"\"{this.releases}\" {UpdateServerPort}");
        }

        public void Dispose()
        {
            this.updateServer.Kill();
            Directory.Delete(this.releases, true);
        }

        void Publish(int number, string text)
        {
            var link = $"/releases/QuareLiaSpeedCheck-{text}.zip";
            File.WriteAllText(Path.Combine(this.releases, text + ".json"), $@"{{
                ""AppName"": ""QuareLiaSpeedCheck"", ""VersionText"": ""{text}"", ""VersionNumber"": {number},
                ""ChangeLog"": ""Release {text}"", ""DownloadLink"": ""{link}"" }}");
            File.WriteAllText(this.releases + link, "zip of " + text);
        }

        [Fact]
        public void ReadsTheCurrentVersionOfAFolder()
        {
            Assert.Equal(0, VersionUpdater.GetCurrentVersion(this.releases + "/releases").VersionNumber);

            File.WriteAllText(VersionUpdater.GetCurrentVersionPath(this.releases), @"{ ""VersionText"": ""1.0.0"", ""VersionNumber"": 100 }");
            var current = VersionUpdater.GetCurrentVersion(this.releases);
            Assert.Equal("1.0.0", current.VersionText);
            Assert.Equal(100, current.VersionNumber);
        }

        [Fact]
        public void ChecksTheNewestReleaseAndFetchesItsZip()
        {
            var newest = VersionUpdater.CheckVersion();
            Assert.Equal(110, newest.VersionNumber);
            Assert.Equal("Release 1.1.0", newest.ChangeLog);

            var link = VersionUpdater.GetFullDownloadLink(newest);
            Assert.Equal($"http://localhost:{UpdateServerPort}/releases/QuareLiaSpeedCheck-1.1.0.zip", link.AbsoluteUri);
            using (var client = new WebClient())
            {
                Assert.Equal("zip of 1.1.0", client.DownloadString(link));
            }

            newest.DownloadLink = "https://downloads.example.com/app.zip";
            Assert.Equal(newest.DownloadLink, VersionUpdater.GetFullDownloadLink(newest).AbsoluteUri);
        }
    }
}
