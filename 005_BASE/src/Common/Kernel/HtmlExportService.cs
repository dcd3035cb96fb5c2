/*
 * Writes pieces of an HTML export through the registered IHtmlExportService. Every Write method
 * appends to a StringBuilder that the caller creates and passes in, while GetRowTable returns its
 * table as a string. The caller decides the order of the Write calls and reads the finished
 * builder.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using System.Collections.Generic;
    using System.Text;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IHtmlExportService (see ServiceContainer).
    public static class HtmlExportService
    {
        public static IHtmlExportService Instance => ServiceContainer.Resolve<IHtmlExportService>();

        /// <summary>
        /// headers gives one entry per column and rows one string array per row. escapeValues is
        /// forwarded unchanged, so whether cell text is escaped is up to the implementation.
        /// </summary>
        public static string GetRowTable(string[] headers, string[][] rows, bool escapeValues) => Instance.GetRowTable(headers, rows, escapeValues);

        public static void WriteItemContentEnd(StringBuilder div) => Instance.WriteItemContentEnd(div);

        public static void WriteItemContentStart(string styleName, StringBuilder div) => Instance.WriteItemContentStart(styleName, div);

        public static void WriteRow(string id, string label, string value, StringBuilder div) => Instance.WriteRow(id, label, value, div);

        public static void WriteRowHref(string id, string label, string url, StringBuilder div, string svgName) => Instance.WriteRowHref(id, label, url, div, svgName);

        /// <summary>
        /// This is the only writer that also takes HtmlExportParameters and a reveal flag. Both
        /// reach the implementation untouched, and it decides how the password is shown.
        /// </summary>
        public static void WriteRowPassword(string id, string label, string password, HtmlExportParameters parameters, StringBuilder div, bool allowRevealPassword)
            => Instance.WriteRowPassword(id, label, password, parameters, div, allowRevealPassword);

        public static void WriteRowTags(string id, string label, IEnumerable<string> tags, StringBuilder div) => Instance.WriteRowTags(id, label, tags, div);
    }
}
