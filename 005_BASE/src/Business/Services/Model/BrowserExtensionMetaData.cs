namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What the browser extension needs of an entry to match it with a web page: its main URL and how to compare.</summary>
    public class BrowserExtensionMetaData
    {
        public string Url { get; set; } = string.Empty;

        public BrowserExtensionLinkerCompareType CompareType { get; set; } = BrowserExtensionLinkerCompareType.DomainName;
    }
}
