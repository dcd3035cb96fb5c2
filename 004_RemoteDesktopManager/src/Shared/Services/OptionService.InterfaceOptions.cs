using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The options of the service interface that the first part of this class does not give.</summary>
    public partial class OptionService
    {
        /// <summary>
        /// Each value is read from the current options on every call, never kept here.
        /// </summary>
        public bool AllowTabArrangement => OptionManager.Options.AllowTabArrangement;

        public bool AllowTabUndocking => OptionManager.Options.AllowTabUndocking;

        /// <summary>There is no AppleScript on Linux.</summary>
        public bool DisableAppleScript => true;

        /// <summary>The footer bar of the macOS window does not exist on Linux.</summary>
        public bool DisableFooterMac => true;

        /// <summary>The ribbon of the macOS window does not exist on Linux.</summary>
        public bool DisableRibbonMac => true;

        public string RDPApplicationPathOverride => OptionManager.Options.RDPApplicationPathOverride;

        public int ServicesSearchTimeout => OptionManager.Options.ServicesSearchTimeout;

        public bool ShowTabsOnUndockedWindows => OptionManager.Options.ShowTabsOnUndockedWindows;
    }
}
