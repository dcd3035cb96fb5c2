using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // Another URL the browser extension treats as the entry's site, and how it is compared.
    [Serializable]
    public class EquivalentUrlItem
    {
        public string Url { get; set; } = string.Empty;

        public BrowserExtensionLinkerCompareType CompareType { get; set; }
    }
}
