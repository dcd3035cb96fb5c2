/*
 * Adds tracking parameters to http and https addresses and opens them in the desktop's browser
 * with xdg-open. Empty input opens nothing, and a failure to start xdg-open is logged without
 * being shown.
 */
using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Opens web pages of the vendor in the user's browser, tagging the visit with the part of the program it came from.</summary>
    public static class TrackingManager
    {
        public const string CampaignHelp = "help";
        public const string CampaignRDMS = "rdms";
        public const string CampaignRegistration = "registration";

        public static void OpenUrl(string url)
        {
            OpenUrl(url, null);
        }

        public static void OpenUrl(string url, string campaign)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            string target = url.Trim();
            // Only absolute http or https addresses get the tags; other schemes and relative text
            // open unchanged.
            if (!string.IsNullOrEmpty(campaign) && Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // An address without a query gets "?utm_source=rdm-linux&utm_campaign=help" for
                // the help campaign; one that already has a query gets "&" in place of "?".
                target += (string.IsNullOrEmpty(uri.Query) ? "?" : "&") + "utm_source=rdm-linux&utm_campaign=" + Uri.EscapeDataString(campaign);
            }

            try
            {
                // The target goes as one quoted argument, with inner quotes percent-encoded so
                // they cannot end the quoting; xdg-open is started directly, not through a shell.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target.Replace("\"", "%22") + "\"") { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }
    }
}
