/*
 * Declares twelve read-only campaign strings and URL opening. The second OpenUrl overload pairs
 * the URL with a campaign string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITrackingService : IService
    {
        string CampaignAbout { get; }
        string CampaignCheckUpdate { get; }
        string CampaignDefault { get; }
        string CampaignEnterpriseOnly { get; }
        string CampaignHelp { get; }
        string CampaignInfo { get; }
        string CampaignRDMO { get; }
        string CampaignRDMS { get; }
        string CampaignRegistration { get; }
        string CampaignSessionAddOnManager { get; }
        string CampaignSessionScriptToolManager { get; }
        string CampaignTaskbar { get; }

        void OpenUrl(string url);
        void OpenUrl(string url, string campaign);
    }
}
