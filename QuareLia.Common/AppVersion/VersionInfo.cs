/*
 * Plain data record describing an application release, read from a local version.json file or from
 * a server reply.
 */
namespace QuareLia.Common.AppVersion {
    public class VersionInfo {
        public string AppName { get; set; }
        public string VersionText { get; set; }
        public int VersionNumber { get; set; }
        public string ChangeLog { get; set; }
        public string DownloadLink { get; set; }
    }
}
