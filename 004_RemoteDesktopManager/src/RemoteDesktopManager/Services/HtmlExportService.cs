/*
 * Writes the HTML fragments of an entry's overview into StringBuilders the caller supplies.
 * WriteItemContentStart opens a section div, each WriteRow method adds one labelled row through
 * AppendRow, and WriteItemContentEnd closes the div, so callers pair start and end themselves.
 * Text is HTML-encoded on the way in with newlines turned into line breaks, and a null builder
 * makes each writer do nothing.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;

    /// <summary>
    /// The building blocks of the HTML overview of an entry: an item block per section, a labelled row per value.
    /// Empty values are left out; passwords are never written in clear.
    /// </summary>
    public class HtmlExportService : IHtmlExportService
    {
        /// <summary>
        /// A fixed-length mask, so the overview shows the same eight dots whatever the real
        /// password's length.
        /// </summary>
        public const string PasswordMask = "••••••••";

        public string ServiceName => "HtmlExportService";

        public string GetRowTable(string[] headers, string[][] rows, bool escapeValues)
        {
            var table = new StringBuilder();
            table.AppendLine("<table class=\"row-table\">");
            // Null or empty headers give a table with no thead. Null rows give an empty tbody, and
            // a null row gives an empty tr.
            if (headers != null && headers.Length > 0)
            {
                table.Append("<thead><tr>");
                foreach (var header in headers)
                {
                    table.Append("<th>").Append(Encode(header)).Append("</th>");
                }

                table.AppendLine("</tr></thead>");
            }

            table.AppendLine("<tbody>");
            foreach (var row in rows ?? new string[0][])
            {
                table.Append("<tr>");
                foreach (var cell in row ?? new string[0])
                {
                    // Cells are text: the caller may keep markup it built itself by asking not to escape.
                    table.Append("<td>").Append(escapeValues ? Encode(cell) : HttpUtility.HtmlEncode(cell ?? string.Empty)).Append("</td>");
                }

                table.AppendLine("</tr>");
            }

            table.AppendLine("</tbody>");
            table.AppendLine("</table>");
            return table.ToString();
        }

        public void WriteItemContentEnd(StringBuilder div)
        {
            div?.AppendLine("</div>");
        }

        public void WriteItemContentStart(string styleName, StringBuilder div)
        {
            // The style name is attribute-encoded; null leaves just the item-content class.
            div?.AppendLine($"<div class=\"item-content {HttpUtility.HtmlAttributeEncode(styleName ?? string.Empty)}\">");
        }

        public void WriteRow(string id, string label, string value, StringBuilder div)
        {
            // A null or empty value writes no row at all, label included. Whitespace still counts
            // as a value here, unlike in WriteRowHref and WriteRowTags.
            if (div == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            AppendRow(div, id, label, Encode(value));
        }

        public void WriteRowHref(string id, string label, string url, StringBuilder div, string svgName)
        {
            if (div == null || string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // The SVG markup from ImageResources goes in as is, not encoded, so it renders as an
            // image rather than as text.
            string icon = string.IsNullOrEmpty(svgName) ? string.Empty : "<span class=\"row-icon\">" + ImageResources.GetSvgRaw(svgName) + "</span>";
            // The URL appears twice: attribute-encoded in href and HTML-encoded as the visible
            // link text.
            AppendRow(div, id, label, $"{icon}<a href=\"{HttpUtility.HtmlAttributeEncode(url)}\">{Encode(url)}</a>");
        }

        public void WriteRowPassword(string id, string label, string password, HtmlExportParameters parameters, StringBuilder div, bool allowRevealPassword)
        {
            if (div == null || string.IsNullOrEmpty(password))
            {
                return;
            }

            // The page is shown in an embedded browser and may be saved: only a mask goes in, and a hint of whether
            // the user may reveal it from the entry's menu.
            string cssClass = allowRevealPassword ? "password" : "password password-locked";
            AppendRow(div, id, label, $"<span class=\"{cssClass}\">{PasswordMask}</span>");
        }

        public void WriteRowTags(string id, string label, IEnumerable<string> tags, StringBuilder div)
        {
            // Blank tags are dropped before the emptiness check, so a list of only blanks, like a
            // null list, writes nothing.
            var values = tags?.Where(t => !string.IsNullOrWhiteSpace(t)).ToArray() ?? new string[0];
            if (div == null || values.Length == 0)
            {
                return;
            }

            AppendRow(div, id, label, string.Join(" ", values.Select(t => $"<span class=\"tag\">{Encode(t)}</span>")));
        }

        /// <summary>
        /// valueHtml is written unencoded, so each caller encodes its own value first; the label
        /// and id are encoded here.
        /// </summary>
        private static void AppendRow(StringBuilder div, string id, string label, string valueHtml)
        {
            div.Append($"<div class=\"row\" id=\"{HttpUtility.HtmlAttributeEncode(id ?? string.Empty)}\">");
            div.Append($"<span class=\"label\">{Encode(label)}</span>");
            div.Append($"<span class=\"value\">{valueHtml}</span>");
            div.AppendLine("</div>");
        }

        private static string Encode(string value)
        {
            // Encoding runs before the newline swap so the inserted br tag is not itself escaped:
            // "a<b\nc" becomes "a&lt;b<br/>c". A carriage return before the newline is kept.
            return HttpUtility.HtmlEncode(value ?? string.Empty).Replace("\n", "<br/>");
        }
    }
}
