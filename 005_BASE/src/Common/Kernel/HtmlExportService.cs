namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Text;

    // Static access to the registered IHtmlExportService (see ServiceContainer).
    public static class HtmlExportService
    {
        public static IHtmlExportService Instance => ServiceContainer.Resolve<IHtmlExportService>();

        public static string GetRowTable(string[] headers, string[][] rows, bool firstColumnIsHeader) => Instance.GetRowTable(headers, rows, firstColumnIsHeader);

        public static void WriteItemContentEnd(StringBuilder html) => Instance.WriteItemContentEnd(html);

        public static void WriteItemContentStart(string styleName, StringBuilder html) => Instance.WriteItemContentStart(styleName, html);

        public static void WriteRow(string id, string label, string value, StringBuilder html) => Instance.WriteRow(id, label, value, html);

        public static void WriteRowHref(string id, string label, string url, StringBuilder html, string svgName) => Instance.WriteRowHref(id, label, url, html, svgName);

        public static void WriteRowPassword(string id, string label, string password, HtmlExportParameters parameters, StringBuilder html, bool allowRevealPassword) => Instance.WriteRowPassword(id, label, password, parameters, html, allowRevealPassword);

        public static void WriteRowTags(string id, string label, string[] values, StringBuilder html) => Instance.WriteRowTags(id, label, values, html);
    }
}
