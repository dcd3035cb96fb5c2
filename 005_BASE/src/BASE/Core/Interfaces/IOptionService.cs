/*
 * Reads and stores application options. LoadOptions fills them and SaveOptions writes them, while
 * SaveOptionExtension stores OptionExtension separately. The other members expose single settings,
 * such as default applications, tab behaviour, notification day counts, timeouts and ping
 * settings, plus the whole IOption object.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOptionService : IService
    {
        bool AllowTabArrangement { get; }
        bool AllowTabUndocking { get; }
        bool CheckForUpdateIncludeBeta { get; }
        AutoUpdateType CheckForUpdateType { get; }
        int CommandLineCodePage { get; }
        string[] ConnectionStatusReportSelectedStatusIDs { get; set; }
        ConnectionCopyParameters CopyOptionParameters { get; set; }
        bool CopyOptionResolveVariables { get; set; }
        FtpApplication DefaultFtpApplication { get; }
        WebBrowserApplication DefaultLogMeInApplication { get; }
        bool DefaultOpenEmbedded { get; }
        VNCType DefaultVNCApplication { get; }
        VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; }
        WebBrowserApplication DefaultWebBrowserApplication { get; }
        bool DisableAppleScript { get; }
        bool DisableExecuteTypingMacroBalloon { get; }
        bool DisableFooterMac { get; }
        /// <summary>
        /// Unlike most flags here, this one is settable, so it can be changed at run time.
        /// </summary>
        bool DisableMultiThreadLoading { get; set; }
        bool DisableRibbonMac { get; }
        FreeRDPCodecLevel FreeRDPCodecLevel { get; }
        FreeRDPGatewayTransport FreeRDPGatewayTransport { get; }
        string GoogleAuthenticatorAccountNameOverride { get; }
        string HttpBrowserLinkerApplicationKey { get; }
        int KeePassDelay { get; }
        int LogMeInProcessTime { get; }
        int MRUPasswordPatternMaxItem { get; }
        /// <summary>
        /// Only the passport and software-renewal day counts are settable; this count and the
        /// warranty count are read-only here.
        /// </summary>
        int NotificationExpiringDays { get; }
        int NotificationExpiringPassportDays { get; set; }
        int NotificationExpiringSoftwareRenewalDays { get; set; }
        int NotificationExpiringWarrantyDays { get; }
        OfflineSecurity OfflineSecurity { get; }
        OptionExtension OptionExtension { get; }
        IOption Options { get; }
        /// <summary>
        /// Ping method and timeout are both settable through this interface.
        /// </summary>
        PingConnectionMethod PingConnectionMethod { get; set; }
        int PingTimeout { get; set; }
        string RDPApplicationPathOverride { get; }
        ScreenConnectVersion ScreenConnectVersion { get; }
        HostValue SelectHostByOption { get; set; }
        int ServicesSearchTimeout { get; }
        bool ShowTabsOnUndockedWindows { get; }
        /// <summary>
        /// Answers whether the given DebugLevel is active.
        /// </summary>
        bool IsDebugLevel(DebugLevel level);
        void LoadOptions();
        /// <summary>
        /// forceSave defaults to false, and the default binds when each caller is compiled.
        /// </summary>
        void SaveOptions(bool forceSave = false);
        void SaveOptionExtension();
    }
}
