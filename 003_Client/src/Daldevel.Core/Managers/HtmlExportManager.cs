/*
 * Builds one self-contained HTML page for a set of entries: a head with inline CSS chosen by the
 * appearance and mode, then one block per entry. Each block has a header (type icon, encoded name
 * and type name), an optional state line, a general section with folder and description, and then
 * type-specific content. Group, credential, data-entry and document entries get a host and
 * credentials section built here, while the other types get whatever their connector's
 * ExportToHtml returns. Rows are written through HtmlExportService, and text placed into markup
 * directly is HTML-encoded. The exceptions are the raw SVG icon and the connector output, which
 * are inserted as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The HTML overview of entries shown by the dashboards: a page with a block per entry, its icon, name, type and
    /// folder, then what the entry's connector descriptor writes (host, credentials, links).
    /// </summary>
    public static class HtmlExportManager
    {
        public static string Export(IEnumerable<Connection> connections, string title, HtmlExportParameters parameters)
        {
            // Null parameters fall back to the defaults, so the Mode and Appearance read below are
            // always available.
            parameters = parameters ?? new HtmlExportParameters();
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html>");
            html.AppendLine("<head>");
            html.AppendLine("<meta charset=\"utf-8\">");
            html.AppendLine("<title>" + HttpUtility.HtmlEncode(title ?? string.Empty) + "</title>");
            html.AppendLine("<style>");
            html.AppendLine(GetStyle(parameters));
            html.AppendLine("</style>");
            html.AppendLine("</head>");
            // For example, Mode Classic with a light appearance gives the body the classes
            // "mode-classic light", which the CSS from GetStyle can target.
            html.AppendLine($"<body class=\"{ModeClass(parameters.Mode)} {(parameters.Appearance == HtmlExportAppearance.Dark ? "dark" : "light")}\">");

            // A null sequence gives an empty page body, and null entries in it are skipped.
            foreach (var connection in connections ?? Enumerable.Empty<Connection>())
            {
                if (connection != null)
                {
                    WriteConnection(connection, parameters, html);
                }
            }

            html.AppendLine("</body>");
            html.AppendLine("</html>");
            return html.ToString();
        }

        /// <summary>The inline SVG icon of the entry's type (empty when the type has none).</summary>
        public static string GetImageFromConnection(Connection connection)
        {
            var descriptor = connection == null ? null : ConnectionTypeManager.GetDescriptor(connection);
            if (descriptor == null || string.IsNullOrEmpty(descriptor.SvgName))
            {
                return string.Empty;
            }

            // Only descriptors derived from BaseDescriptor carry a palette; other descriptors use
            // the default one.
            var palette = descriptor is BaseDescriptor baseDescriptor ? baseDescriptor.ImagePaletteType : ImagePaletteType.Default;
            // The raw SVG text is returned for direct insertion into the page, and an empty string
            // stands in when no image is found.
            return ImageResources.GetSvgRaw(descriptor.SvgName, palette) ?? string.Empty;
        }

        private static string ModeClass(HtmlExportMode mode)
        {
            // Lower-cases the enum name, for example Classic becomes "mode-classic".
            return "mode-" + mode.ToString().ToLowerInvariant();
        }

        private static void WriteConnection(Connection connection, HtmlExportParameters parameters, StringBuilder html)
        {
            html.AppendLine("<div class=\"item\">");
            html.AppendLine("<div class=\"item-header\">");
            html.AppendLine("<div class=\"icon\">" + GetImageFromConnection(connection) + "</div>");
            html.AppendLine("<div class=\"title\">");
            html.AppendLine("<span class=\"name\">" + HttpUtility.HtmlEncode(connection.NameFormatted ?? string.Empty) + "</span>");
            html.AppendLine("<span class=\"type\">" + HttpUtility.HtmlEncode(ConnectionTypeManager.GetTypeName(connection)) + "</span>");
            html.AppendLine("</div>");
            html.AppendLine("</div>");

            // The item's content is gathered in its own builder and added to the page after the
            // header, before the item's closing div.
            var div = new StringBuilder();
            if (parameters.ShowState)
            {
                WriteState(connection, div);
            }

            HtmlExportService.WriteItemContentStart("General", div);
            HtmlExportService.WriteRow("Folder", UIResources.gbFolder, connection.GroupMain, div);
            HtmlExportService.WriteRow("Description", UIResources.lblDescription, connection.Description, div);
            HtmlExportService.WriteItemContentEnd(div);

            // These four types have no connector output here; they get the host and credentials
            // section instead.
            if (connection.ConnectionType != ConnectionType.Group
                && connection.ConnectionType != ConnectionType.Credential
                && connection.ConnectionType != ConnectionType.DataEntry
                && connection.ConnectionType != ConnectionType.Document)
            {
                var connector = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);
                if (connector != null)
                {
                    // The connector's HTML is appended without encoding; a type with no connector
                    // gets only the general section.
                    div.Append(connector.ExportToHtml(connection, parameters));
                }
            }
            else
            {
                WriteCredentials(connection, div);
            }

            html.Append(div);
            html.AppendLine("</div>");
        }

        private static void WriteCredentials(Connection connection, StringBuilder div)
        {
            string host = ConnectionTypeManager.GetHost(connection);
            string userName = ConnectionTypeManager.GetHostUserName(connection, false);
            string domain = ConnectionTypeManager.GetHostDomain(connection, false);
            string password = ConnectionTypeManager.GetHostPassword(connection, false);
            // When host, user name, domain and password are all empty, the whole section, heading
            // included, is left out.
            if (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(domain) && string.IsNullOrEmpty(password))
            {
                return;
            }

            HtmlExportService.WriteItemContentStart(connection.ConnectionType.ToString(), div);
            HtmlExportService.WriteRow("Host", UIResources.lblHost, host, div);
            HtmlExportService.WriteRow("UserName", UIResources.lblUserName, userName, div);
            HtmlExportService.WriteRow("Domain", UIResources.lblDomain, domain, div);
            // The password row is given a permission flag for this entry that controls whether it
            // may be revealed.
            HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, password, null, div, SecurityManager.AllowRevealPassword(connection));
            HtmlExportService.WriteItemContentEnd(div);
        }

        private static void WriteState(Connection connection, StringBuilder div)
        {
            var states = new List<string>();
            if (!string.IsNullOrEmpty(connection.Status))
            {
                states.Add(ConnectionStatusManager.GetConnectionStatusText(connection.Status));
            }

            if (connection.IsExpired)
            {
                states.Add(UIResources.gbExpiredEntries);
            }
            else
            {
                // Used only for entries that are not yet expired; a negative count adds nothing,
                // so for example 3 gives "3" followed by the lowercase days label.
                int days = connection.GetExpirationDays();
                if (days >= 0)
                {
                    states.Add(string.Format("{0} {1}", days, UIResources.lblDaysLowercase));
                }
            }

            if (states.Count == 0)
            {
                return;
            }

            // Each part is encoded on its own and the parts are joined with " - "; no state line
            // is written when neither a status nor an expiry applies.
            div.AppendLine("<div class=\"state\">" + string.Join(" - ", states.Select(HttpUtility.HtmlEncode)) + "</div>");
        }

        private static string GetStyle(HtmlExportParameters parameters)
        {
            bool dark = parameters.Appearance == HtmlExportAppearance.Dark;
            string background = dark ? "#1e1e1e" : "#ffffff";
            string foreground = dark ? "#e0e0e0" : "#202020";
            string muted = dark ? "#a7a7a7" : "#6d6d6d";
            string border = dark ? "#3a3a3a" : "#e1e1e1";
            string font = parameters.Mode == HtmlExportMode.Classic ? "Tahoma, Verdana, sans-serif" : "'Open Sans', 'Segoe UI', sans-serif";
            // Doubled braces in this interpolated verbatim string produce the single braces of the
            // CSS rules; only the colours and the font come from the parameters.
            return $@"body {{ background: {background}; color: {foreground}; font-family: {font}; font-size: 13px; margin: 12px; }}
.item {{ border-bottom: 1px solid {border}; padding-bottom: 8px; margin-bottom: 12px; }}
.item-header {{ display: flex; align-items: center; }}
.item-header .icon svg {{ width: 32px; height: 32px; margin-right: 10px; }}
.item-header .title {{ display: flex; flex-direction: column; }}
.item-header .name {{ font-size: 16px; font-weight: bold; }}
.item-header .type, .label {{ color: {muted}; }}
.state {{ margin: 6px 0; font-weight: bold; }}
.item-content {{ margin: 8px 0; }}
.row {{ display: flex; padding: 2px 0; }}
.row .label {{ width: 160px; flex-shrink: 0; }}
.row-icon svg {{ width: 14px; height: 14px; margin-right: 4px; vertical-align: middle; }}
.tag {{ border: 1px solid {border}; border-radius: 3px; padding: 0 4px; margin-right: 4px; }}
a {{ color: #1f85eb; }}
table.row-table {{ border-collapse: collapse; }}
table.row-table th, table.row-table td {{ border: 1px solid {border}; padding: 2px 6px; text-align: left; }}";
        }
    }
}
