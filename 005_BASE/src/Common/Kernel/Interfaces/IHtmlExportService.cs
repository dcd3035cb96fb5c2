/*
 * Each Write method receives the target StringBuilder, so output goes only to a builder the caller
 * owns and one builder can gather several calls. GetRowTable alone returns a string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>Writes the parts of the HTML overview of an entry (item blocks, rows, tables).</summary>
    public interface IHtmlExportService : IService
    {
        string GetRowTable(string[] headers, string[][] rows, bool escapeValues);
        void WriteItemContentEnd(StringBuilder div);
        void WriteItemContentStart(string styleName, StringBuilder div);
        void WriteRow(string id, string label, string value, StringBuilder div);
        void WriteRowHref(string id, string label, string url, StringBuilder div, string svgName);
        /// <summary>
        /// HtmlExportParameters is written with its Business prefix because this file imports only
        /// System namespaces.
        /// </summary>
        void WriteRowPassword(string id, string label, string password, Business.HtmlExportParameters parameters, StringBuilder div, bool allowRevealPassword);
        void WriteRowTags(string id, string label, IEnumerable<string> tags, StringBuilder div);
    }
}
