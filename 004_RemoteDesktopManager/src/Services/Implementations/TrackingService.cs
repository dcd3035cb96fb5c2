/*
 * Exposes the campaign names used to tag visits to the vendor's pages and forwards URL opening to
 * TrackingManager. Most names are literals; the help, RDMS and registration names are read from
 * TrackingManager.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Opens the vendor's web pages, tagged with the part of the program the visit comes from (see <see cref="TrackingManager"/>).</summary>
    public class TrackingService : ITrackingService
    {
        public string ServiceName => nameof(TrackingService);

        public string CampaignAbout => "about";

        public string CampaignCheckUpdate => "checkupdate";

        public string CampaignDefault => "default";

        public string CampaignEnterpriseOnly => "enterpriseonly";

        /// <summary>
        /// Read from TrackingManager instead of being a literal, like CampaignRDMS and
        /// CampaignRegistration below.
        /// </summary>
        public string CampaignHelp => TrackingManager.CampaignHelp;

        public string CampaignInfo => "info";

        public string CampaignRDMO => "rdmo";

        public string CampaignRDMS => TrackingManager.CampaignRDMS;

        public string CampaignRegistration => TrackingManager.CampaignRegistration;

        public string CampaignSessionAddOnManager => "sessionaddonmanager";

        public string CampaignSessionScriptToolManager => "sessionscripttoolmanager";

        public string CampaignTaskbar => "taskbar";

        public void OpenUrl(string url)
        {
            TrackingManager.OpenUrl(url);
        }

        /// <summary>
        /// Both overloads only forward to the matching TrackingManager.OpenUrl overload.
        /// </summary>
        public void OpenUrl(string url, string campaign)
        {
            TrackingManager.OpenUrl(url, campaign);
        }
    }
}
