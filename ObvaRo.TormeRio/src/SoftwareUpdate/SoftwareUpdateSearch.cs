using System;
using System.Net;
using System.Reflection;
using ObvaRo.Config;

namespace ObvaRo.TormeRio.SoftwareUpdate
{
    /// <summary>
    /// Asks the update server for &lt;ServerUrl&gt;&lt;appName&gt;.txt: the latest version, the
    /// zip file name and the change history URL, a line each.
    /// </summary>
    public class SoftwareUpdateSearch
    {
        /// <exception cref="WebException">The server could not be reached.</exception>
        /// <exception cref="ArgumentException">appName is empty.</exception>
        public SoftwareUpdateSearch(Assembly assembly, string appName)
        {
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentException("No application name to search software updates for.", "appName");

            string serverUrl = Configuration.Provider.GetOrCreateValue("SoftwareUpdate", "ServerUrl",
                "https://www.vendor.example/downloads/").StringValue;
            string[] lines;
            using (var client = new WebClient())
            {
                lines = client.DownloadString(serverUrl + appName + ".txt").Replace("\r", "").Split('\n');
            }

            Version version;
            // An answer that can't be read leaves LatestVersion null.
            if (Version.TryParse(lines[0].Trim(), out version)) LatestVersion = version;
            DownloadFile = lines.Length > 1 ? lines[1].Trim() : "";
            ChangeHistoryUrl = lines.Length > 2 ? lines[2].Trim() : "";
            UpdateAvailable = LatestVersion != null && LatestVersion > assembly.GetName().Version;
        }

        public Version LatestVersion { get; private set; }

        public bool UpdateAvailable { get; private set; }

        public string DownloadFile { get; private set; }

        public string ChangeHistoryUrl { get; private set; }
    }
}
