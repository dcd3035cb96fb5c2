namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Another URL that the browser extension treats as the URL of a web entry.
    /// </summary>
    public class EquivalentUrlItem : BaseEntrySettings
    {
        public string Url { get; set; }

        public BrowserExtensionLinkerCompareType CompareType { get; set; } = BrowserExtensionLinkerCompareType.DomainName;
    }
}
