/*
 * Reads the installed version from a local version.json and asks the configured server for the
 * latest release, resolving server-relative links against one root URI.
 */
namespace QuareLia.Common.AppVersion {
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using Newtonsoft.Json;

    public class VersionUpdater {
        private static readonly string RootUrl = ConfigurationManager.AppSettings["Server"];
        private static readonly string AppName = ConfigurationManager.AppSettings["AppName"];
        /// <summary>
        /// Built once from the Server setting, which must be an absolute URI or type initialization
        /// fails.
        /// </summary>
        private static Uri RootUri = new Uri(RootUrl);

        public static string GetCurrentVersionPath(string folder) {
            return Path.Combine(folder, "version.json");
        }

        public static VersionInfo GetCurrentVersion(string folder) {
            var path = GetCurrentVersionPath(folder);
            if (File.Exists(path)) {
                return CommonUtils.DeserializeJsonFile<VersionInfo>(path);
            }
            // A missing file yields an empty record, so VersionNumber reads 0.
            return new VersionInfo();
        }

        public static VersionInfo CheckVersion() {
            using (var client = new WebClient()) {
                var json = client.DownloadString(new Uri(RootUri, "/api/v1/version/latest?app=" + Uri.EscapeDataString(AppName)));
                return JsonConvert.DeserializeObject<VersionInfo>(json);
            }
        }

        public static Uri GetFullDownloadLink(VersionInfo info) {
            // A relative DownloadLink resolves against the root; an absolute one replaces it.
            return new Uri(RootUri, info.DownloadLink);
        }
    }
}
