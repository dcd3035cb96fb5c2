/*
 * Builds a small HTML page from the parent data source's fields. GetHtml opens the table, adds one
 * encoded row per field through AddRow, and then closes the page.
 */
using System.Net;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Describes the data source as HTML (name, type, state) for the data source information page.
    /// </summary>
    public class InformationSubDataSource : SubDataSource
    {
        public virtual string GetHtml()
        {
            var ds = Parent;
            var html = new StringBuilder();
            html.Append("<html><body><table>");
            // With no parent, the page is still well formed, just with an empty table.
            if (ds != null)
            {
                AddRow(html, "Name", ds.Name);
                AddRow(html, "Type", ds.TypeName);
                AddRow(html, "ID", ds.ID.ToString());
                AddRow(html, "Description", ds.Description);
                AddRow(html, "Read only", ds.IsReadOnly.ToString());
                AddRow(html, "Offline", ds.IsOffline.ToString());
            }

            html.Append("</table></body></html>");
            return html.ToString();
        }

        protected static void AddRow(StringBuilder html, string label, string value)
        {
            // Label and value are HTML-encoded, so a name such as a<b shows as text. A null value
            // gives an empty cell.
            html.Append("<tr><td>").Append(WebUtility.HtmlEncode(label)).Append("</td><td>")
                .Append(WebUtility.HtmlEncode(value ?? string.Empty)).Append("</td></tr>");
        }
    }
}
