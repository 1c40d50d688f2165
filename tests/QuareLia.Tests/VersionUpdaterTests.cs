namespace QuareLia.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using Newtonsoft.Json;
    using QuareLia.Common.AppVersion;
    using Xunit;

    /// <summary>
    /// VersionUpdater as the app and the updater call it, against the update server stand-in that
    /// this test starts on the Server of the tests' App.config, with releases of its own.
    /// </summary>
    public class VersionUpdaterTests : IDisposable
    {
        const int UpdateServerPort = 5081;
        static readonly VersionUpdaterWithAppConfig Updater = VersionUpdaterWithAppConfig.Create();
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

        static VersionInfo Parse(string json)
        {
            return JsonConvert.DeserializeObject<VersionInfo>(json);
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
            Assert.Equal(0, Parse(Updater.GetCurrentVersion(this.releases + "/releases")).VersionNumber);

            File.WriteAllText(Path.Combine(this.releases, "version.json"), @"{ ""VersionText"": ""1.0.0"", ""VersionNumber"": 100 }");
            var current = Parse(Updater.GetCurrentVersion(this.releases));
            Assert.Equal("1.0.0", current.VersionText);
            Assert.Equal(100, current.VersionNumber);
        }

        [Fact]
        public void ChecksTheNewestReleaseAndFetchesItsZip()
        {
            var newest = Parse(Updater.CheckVersion());
            Assert.Equal(110, newest.VersionNumber);
            Assert.Equal("Release 1.1.0", newest.ChangeLog);

            var link = Updater.GetFullDownloadLink(JsonConvert.SerializeObject(newest));
            Assert.Equal($"http://localhost:{UpdateServerPort}/releases/QuareLiaSpeedCheck-1.1.0.zip", link.AbsoluteUri);
            using (var client = new WebClient())
            {
                Assert.Equal("zip of 1.1.0", client.DownloadString(link));
            }

            newest.DownloadLink = "https://downloads.example.com/app.zip";
            Assert.Equal(newest.DownloadLink, Updater.GetFullDownloadLink(JsonConvert.SerializeObject(newest)).AbsoluteUri);
        }
    }

    /// <summary>
    /// Calls VersionUpdater, which reads App.config, in an AppDomain of its own with the tests'
    /// App.config. The tests run in the test host's domain, with the host's config: xunit.runner.json
    /// turns xunit's AppDomain off, as Mono now and then crashed unloading it after TLS traffic.
    /// </summary>
    public class VersionUpdaterWithAppConfig : MarshalByRefObject
    {
        public static VersionUpdaterWithAppConfig Create()
        {
            var assembly = typeof(VersionUpdaterWithAppConfig).Assembly.Location;
            var domain = AppDomain.CreateDomain("App.config", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(assembly),
                ConfigurationFile = assembly + ".config",
            });
            return (VersionUpdaterWithAppConfig)domain.CreateInstanceFromAndUnwrap(assembly, typeof(VersionUpdaterWithAppConfig).FullName);
        }

        /// <summary>
        /// VersionInfo is not serializable, so it crosses the domains as JSON.
        /// </summary>
        public string GetCurrentVersion(string folder)
        {
            return JsonConvert.SerializeObject(VersionUpdater.GetCurrentVersion(folder));
        }

        public string CheckVersion()
        {
            return JsonConvert.SerializeObject(VersionUpdater.CheckVersion());
        }

        public Uri GetFullDownloadLink(string info)
        {
            return VersionUpdater.GetFullDownloadLink(JsonConvert.DeserializeObject<VersionInfo>(info));
        }
    }
}
