/*
 * Looks for a newer published version. CheckForUpdateAsync runs the check on the thread pool: it
 * downloads the product information text, picks the highest version for the product key with
 * FindPublishedVersion and compares it with the running version. A newer version is first offered
 * to UpdateAvailable handlers; if none sets Handled, a message with a download action is shown.
 * Every message goes through UIService.Invoke because the check runs on a pool thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Checks for a newer version in the vendor's product information (lines "Name.Version=x.y.z.w"). The update
    /// server is not part of this edition: when it cannot be reached the check ends without a version and, unless
    /// silent, the user is told.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        public const string ProductInfoUrl = "https://vendor.example/productInfo.htm";
        public const string VersionHistoryUrl = "https://vendor.example/remote-desktop-manager/release-notes";
        private const string ProductKey = "RDMLinux";
        private const string BetaProductKey = "RDMLinuxBeta";
        /// <summary>
        /// Applied both to the connection and to reading the response, in milliseconds.
        /// </summary>
        private const int TimeoutMilliseconds = 10000;

        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        public string ServiceName => nameof(UpdateService);

        public Task<Version> CheckForUpdateAsync(bool silent, bool startup)
        {
            return Task.Run(() => this.CheckForUpdate(silent, startup));
        }

        /// <summary>The newest published version in the product information text, or null.</summary>
        public static Version FindPublishedVersion(string productInfo, bool includeBeta)
        {
            Version found = null;
            foreach (string line in (productInfo ?? string.Empty).Replace("\r\n", "\n").Replace('|', '\n').Split('\n'))
            {
                int equal = line.IndexOf('=');
                if (equal < 0)
                {
                    continue;
                }

                string key = line.Substring(0, equal).Trim();
                bool release = string.Equals(key, ProductKey + ".Version", StringComparison.OrdinalIgnoreCase);
                bool beta = includeBeta && string.Equals(key, BetaProductKey + ".Version", StringComparison.OrdinalIgnoreCase);
                // Keys match without regard to case; values that fail Version.TryParse are
                // skipped, and a later lower version does not replace a higher one.
                if ((release || beta) && Version.TryParse(line.Substring(equal + 1).Trim(), out Version version) && (found == null || version > found))
                {
                    found = version;
                }
            }

            return found;
        }

        private Version CheckForUpdate(bool silent, bool startup)
        {
            string productInfo;
            try
            {
                // Only network, I/O, unsupported-scheme and bad-URI errors turn into a null
                // result; any other exception faults the returned task.
                productInfo = Download(ProductInfoUrl);
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is NotSupportedException || ex is UriFormatException)
            {
                LogManager.LogDebug("Check for update: " + ex.Message, DebugLevel.Info);
                if (!silent)
                {
                    Kernel.UIService.Invoke(() => Kernel.UIService.ShowErrorMessage(MsgResources.UnableToCheckForUpdates));
                }

                return null;
            }

            // A running version that does not parse counts as 0.0, so any published version is
            // newer.
            Version current = Version.TryParse(ApplicationManager.Version, out Version running) ? running : new Version(0, 0);
            Version published = FindPublishedVersion(productInfo, Kernel.OptionService.Instance.CheckForUpdateIncludeBeta);
            bool skipped = startup && published != null && string.Equals(published.ToString(), OptionManager.Options.CheckForUpdateVersionToSkip, StringComparison.Ordinal);
            if (published == null || published <= current || skipped)
            {
                if (!silent)
                {
                    Kernel.UIService.Invoke(() => Kernel.UIService.ShowMessage(MsgResources.YouHaveTheLatestVersion));
                }

                return null;
            }

            var args = new UpdateAvailableEventArgs(published, VersionHistoryUrl);
            // A handler sets Handled to take over; otherwise the default message below is shown.
            this.UpdateAvailable?.Invoke(this, args);
            if (!args.Handled)
            {
                Kernel.UIService.Invoke(() => Kernel.UIService.ShowMessageWithAction(ApplicationManager.ApplicationName,
                    string.Format(MsgResources.ANewVersionXIsAvailable, published), UIResources.lblDownload,
                    (sender, e) => TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteDownload, Kernel.TrackingService.Instance.CampaignCheckUpdate)));
            }

            return published;
        }

        private static string Download(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            // Sent as the application name, a slash, then the version.
            request.UserAgent = ApplicationManager.ApplicationName + "/" + ApplicationManager.Version;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
