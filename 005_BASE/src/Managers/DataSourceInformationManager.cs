/*
 * Builds HTML fragments into a caller-supplied StringBuilder for a data source information view,
 * and wraps a data source's finished fragment into a standalone XHTML page with embedded CSS.
 * BeginTable opens a div, an optional title and a table with tbody, which EndTable closes in
 * reverse order, so each BeginTable needs one matching EndTable. The row methods each emit one tr
 * between them. Text arguments are written into the markup verbatim.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceInformationManager
    {
        /// <summary>
        /// Writes a div holding the name, with a class attribute only when cssClass is non-empty.
        /// An empty or null name writes nothing, which is how BeginTable omits the title when no
        /// name is passed.
        /// </summary>
        public static void AddHeader(StringBuilder sb, string name, string cssClass = "HeaderTitle")
        {
            if (sb == null)
                return;

            if (string.IsNullOrEmpty(name))
                return;

            if (string.IsNullOrEmpty(cssClass))
                sb.AppendFormat("<div>{0}</div>", name);
            else
                sb.AppendFormat("<div class=\"{1}\">{0}</div>", name, cssClass);

            sb.AppendLine();
        }

        public static void AddHeaderRow(StringBuilder sb, IEnumerable<string> values, string cssClass = "label")
        {
            // Materializing once lets Count, First and Skip walk the same list instead of
            // re-enumerating a possibly lazy source.
            values = values.ToList();
            if (values.Count() == 0)
                return;

            sb.AppendLine("<tr>");

            string item1 = values.First();
            // The first cell also gets "small", marking it as the row's label column. For example,
            // values {"Name","A","B"} give three cells, and only the first has "label small".
            sb.AppendFormat("<td class=\"{1} small\">{0}</td>", item1, cssClass);
            sb.AppendLine();

            values.Skip(1).ForEach(v =>
            {
                sb.AppendFormat("<td class=\"{1}\">{0}</td>", v, cssClass);
                sb.AppendLine();
            });

            sb.AppendLine("</tr>");
        }

        public static void AddRow(StringBuilder sb, IEnumerable<string> values, string cssClassFirstItem = "value", string cssClass = "value")
        {
            // Same shape as AddHeaderRow, but the first cell's class comes from cssClassFirstItem
            // and no "small" is added.
            values = values.ToList();
            if (values.Count() == 0)
                return;

            sb.AppendLine("<tr>");

            string item1 = values.First();
            sb.AppendFormat("<td class=\"{1}\">{0}</td>", item1, cssClassFirstItem);
            sb.AppendLine();

            values.Skip(1).ForEach(v =>
            {
                sb.AppendFormat("<td class=\"{1}\">{0}</td>", v, cssClass);
                sb.AppendLine();
            });

            sb.AppendLine("</tr>");
        }

        /// <summary>
        /// Emits a spacer row: one empty self-closed cell spanning colSpan columns. The default of
        /// 3 matches the label, value and subvalue cells of the other rows.
        /// </summary>
        public static void AddRow(StringBuilder sb, int colSpan = 3)
        {
            if (sb == null)
                return;

            sb.AppendLine("<tr>");
            sb.AppendFormat("<td class=\"blank\" colspan=\"{0}\" />", colSpan);
            sb.AppendLine();
            sb.AppendLine("</tr>");
        }

        public static void AddRow(StringBuilder sb, string label, bool value, string subValue = null)
        {
            if (sb == null)
                return;

            sb.AppendLine("<tr>");
            sb.AppendFormat("<td class=\"label small\">{0}</td>", label);
            sb.AppendLine();
            // True renders a filled square with class "success", and false renders an empty square
            // with "fail".
            sb.AppendFormat("<td class=\"value {0}\">{1}</td>", value ? "success" : "fail", value ? "■" : "□");
            sb.AppendLine();
            // An empty third cell is still written, so the row keeps three columns.
            if (string.IsNullOrEmpty(subValue))
                sb.Append("<td></td>");
            else
                sb.AppendFormat("<td class=\"subvalue\">{0}</td>", subValue);
            sb.AppendLine();
            sb.AppendLine("</tr>");
        }

        public static void AddRow(StringBuilder sb, string label, string value, string subValue = null, string valueToolTip = null, string subValueToolTip = null)
        {
            if (sb == null)
                return;

            sb.AppendLine("<tr>");
            sb.AppendFormat("<td class=\"label small\">{0}</td>", label);
            sb.AppendLine();
            // The title attribute, including its leading space, is added only when a tooltip is
            // given; otherwise placeholder {1} becomes empty.
            sb.AppendFormat("<td class=\"value\"{1}>{0}</td>", value, string.IsNullOrEmpty(valueToolTip) ? string.Empty : $" title=\"{valueToolTip}\"");
            sb.AppendLine();
            if (string.IsNullOrEmpty(subValue))
                sb.Append("<td></td>");
            else
                sb.AppendFormat("<td class=\"subvalue\"{1}>{0}</td>", subValue, string.IsNullOrEmpty(subValueToolTip) ? string.Empty : $" title=\"{subValueToolTip}\"");
            sb.AppendLine();
            sb.AppendLine("</tr>");
        }

        public static void AddRowBarChart(StringBuilder sb, string label, double percent, string description)
        {
            sb.AppendLine("<tr>");

            sb.AppendFormat("<td class=\"label small\">{0}</td>", label);
            sb.AppendLine();
            sb.AppendLine("<td class=\"blank\" colspan=\"2\">");
            sb.AppendLine("<div class=\"colcontainer\">");

            // Percent is used directly as a CSS width formatted to one decimal, so 42.37 gives
            // "width: 42.4%". At 100 or above the extra "full" class is added, but the width is
            // written as given.
            sb.AppendFormat("<div class=\"col green{2}\" style=\"width: {0:0.0}%; \"><span style=\"white-space: pre;\">{1}</span></div>", percent, description, percent >= 100 ? " full" : string.Empty);
            sb.AppendLine();
            sb.AppendLine("</div>");
            sb.AppendLine("</td>");

            sb.AppendLine("</tr>");
        }

        /// <summary>
        /// Opens a div with the given class and writes name right after the opening tag. Unlike
        /// BeginTable it writes no title div and no table, and it adds no closing tag.
        /// </summary>
        public static void BeginHeader(StringBuilder sb, string name, string cssClass = "Container")
        {
            BeginTag(sb, "div", cssClass, name);
        }

        /// <summary>
        /// Opening order is div, optional title div, table, tbody. EndTable closes tbody, table and
        /// div to match this order.
        /// </summary>
        public static void BeginTable(StringBuilder sb, string name = null, string cssClass1 = "Container", string cssClass2 = "title", string cssClass3 = null)
        {
            if (sb == null)
                return;

            BeginDiv(sb, cssClass1);
            AddHeader(sb, name, cssClass2);
            BeginTable2(sb, cssClass3);
        }

        public static void EndTable(StringBuilder sb)
        {
            if (sb == null)
                return;

            sb.AppendLine("</tbody>");
            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
        }

        /// <summary>
        /// Returns null for a null data source. Otherwise the body is the HTML produced by the data
        /// source's Information object, and the title shows its name and type.
        /// </summary>
        public static string Export(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return null;

            var sb = new StringBuilder();

            string content = dataSource.Information.GetHtml();

            sb.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">");
            sb.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            sb.AppendLine("<head>");

            sb.AppendFormat("    <title>{0} ({1})</title>", dataSource.Name, dataSource.DataSourceType);
            sb.AppendLine();

            // The stylesheet is read from an embedded resource and passed through PrepareCssText
            // before being placed in the head.
            sb.Append(ManifestManager.PrepareCssText(ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.CSS.MyDataSourceInformationHtmlStyle.css")));
            sb.AppendLine();

            sb.AppendLine("</head>");
            sb.AppendLine("<body>");

            sb.Append(content);
            sb.AppendLine();

            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            return sb.ToString();
        }

        private static void BeginDiv(StringBuilder sb, string cssClass)
        {
            BeginTag(sb, "div", cssClass);
        }

        private static void BeginTable2(StringBuilder sb, string cssClass)
        {
            BeginTag(sb, "table", cssClass);
            BeginTag(sb, "tbody");
        }

        /// <summary>
        /// Writes only an opening tag, with an optional class and optional text content, then ends
        /// the line. An empty tag name writes nothing.
        /// </summary>
        private static void BeginTag(StringBuilder sb, string tag, string cssClass = null, string value = null)
        {
            if (sb == null)
                return;

            if (string.IsNullOrEmpty(tag))
                return;

            if (string.IsNullOrEmpty(cssClass))
                sb.AppendFormat("<{0}>", tag);
            else
                sb.AppendFormat("<{0} class=\"{1}\">", tag, cssClass);

            if (!string.IsNullOrEmpty(value))
                sb.Append(value);

            sb.AppendLine();
        }
    }
}
