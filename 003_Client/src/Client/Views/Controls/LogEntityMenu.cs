/*
 * Context menu for one connection log entry, built from a UI definition whose signal bindings
 * reach the private handlers below. The per-entry handlers pass the held log entity to LogActions
 * or select its connection in the main window. The three export handlers ignore the entity: each
 * walks every top-level row of the shared log tree view and writes twelve columns to a CSV, HTML
 * or XML file picked in a save panel. The Refresh callback, supplied by the owner, is how the menu
 * asks the log list to reload; it runs after flagging an entry as closed or when the user requests
 * it.
 */
using System;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Client.Helpers;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Kernel;
using Action = System.Action;
using HtmlExportService = Daldevel.RemoteDesktopManager.Kernel.HtmlExportService;
using ImportExportService = Daldevel.RemoteDesktopManager.Kernel.ImportExportService;

namespace Client.Views.Controls
{
    public class LogEntityMenu : Menu
    {
        /// <summary>
        /// May be null; OnFocusSession returns early in that case, while the other entry commands
        /// pass it to LogActions as it is.
        /// </summary>
        private readonly ConnectionLogEntity logEntity;

        /// <summary>
        /// Source of all export data: the exports read this view's model, not logEntity, so they
        /// cover every top-level row in the list at the time of export.
        /// </summary>
        private readonly TreeView treeViewLogs;

        /// <summary>
        /// Set by the owner to reload the log list; the getter is private, so outside code can only
        /// assign it. It is invoked with ?., so leaving it unset makes the call a no-op.
        /// </summary>
        public Action Refresh { private get; set; }

        /// <summary>
        /// Chains to the private constructor so the builder exists before base() runs, because the
        /// base Menu is created from the handle of the builder's MainWidget object.
        /// </summary>
        public LogEntityMenu(ConnectionLogEntity entity, TreeView treeView) : this(entity, BuilderHelper.CreateBuilder("Views.Controls.LogEntityMenu"), treeView)
        {
        }

        private LogEntityMenu(ConnectionLogEntity entity, Builder builder, TreeView treeView) : base(builder.GetObject("MainWidget").Handle)
        {
            // Connects the signal handlers named in the UI definition to this instance, which is
            // how the private On* methods get called.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.logEntity = entity;
            this.treeViewLogs = treeView;
        }

        private void OnFocusSession(object sender, EventArgs args)
        {
            if(logEntity == null)
            {
                return;
            }

            // Looks the connection up by the log's ConnectionID in string form and asks the main
            // window to select it.
            UIManager.FrmMain.SelectConnection(ConnectionManager.FindConnection(logEntity.ConnectionID.ToString()));
        }

        private void OnViewDetails(object sender, EventArgs args)
        {
            LogActions.ViewLogEntry(this.logEntity);
        }

        private void OnViewOnOpenComment(object sender, EventArgs args)
        {
            LogActions.ViewLogOpenPrompt(this.logEntity);
        }

        private void OnViewOnCloseComment(object sender, EventArgs args)
        {
            LogActions.ViewLogClosePrompt(this.logEntity);
        }

        private void OnEditNotes(object sender, EventArgs args)
        {
            LogActions.EditLogEntryComment(this.logEntity);
        }

        private void OnFlagAsClosed(object sender, EventArgs args)
        {
            LogActions.FlagAsClosed(this.logEntity);
            // Reloads after the state change so the list shows the entry as closed.
            Refresh?.Invoke();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            Refresh?.Invoke();
        }

        private void OnExportCsv(object sender, EventArgs args)
        {
            // The result is used only as the suggested name offered in the save panel.
            string filename = StringUtils.ToNotNullOrEmpty(string.Empty, ".csv");

            // The callback receives the chosen path; a null or empty path means there is nothing
            // to write, so it returns.
            UIManager.ShowSavePanel(FilterConsts.CSV_FILTER, filename, (filePath) =>
             {
                 if (string.IsNullOrEmpty(filePath))
                 {
                     return;
                 }

                 StringBuilder data = new StringBuilder();

                 // Header order is fixed here and must match the order of the cell list built for
                 // each row below, twelve fields in all.
                 string headerRow = Csv.WriteCsvItems(new string[] {UIResources.gbMessage, UIResources.gbLogDate,
                     UIResources.gbEndDate,
                     UIResources.gbRecording,
                     UIResources.gbOnOpenComment,
                     UIResources.gbActiveTime,
                     UIResources.gbDuration,
                     UIResources.gbOnCloseComment,
                     UIResources.gbDatabaseUsername,
                     UIResources.gbUserName,
                     UIResources.gbHost,
                     UIResources.gbConnectionType });

                 data.AppendLine(headerRow);

                 // IterNthChild with an increasing index visits top-level rows 0, 1, 2 and so on,
                 // and returns false once the index passes the last row, which ends the loop;
                 // child rows are not visited. With an empty model only the header line is
                 // written.
                 int i = 0;
                 Gtk.TreeIter iter = new TreeIter();

                 while (treeViewLogs.Model.IterNthChild(out iter, i++))
                 {
                     // Model columns are not read in order: column 0 comes first, then columns 2,
                     // 3 and 4, then column 1 fifth under the open-comment heading, then columns 5
                     // to 11. A null cell becomes an empty string, so every row keeps twelve
                     // fields.
                     string dataRow = Csv.WriteCsvItems(new string[] { treeViewLogs.Model.GetValue(iter, 0)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 2)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 3)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 4)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 1)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 5)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 6)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 7)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 8)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 9)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 10)?.ToString() ?? string.Empty,
                     treeViewLogs.Model.GetValue(iter, 11)?.ToString() ?? string.Empty });

                     data.AppendLine(dataRow);
                 }

                 // Writes the whole text in one call, replacing any existing file at that path.
                 System.IO.File.WriteAllText(filePath, data.ToString());
             });
        }

        private void OnExportHtml(object sender, EventArgs args)
        {
            string filename = StringUtils.ToNotNullOrEmpty(string.Empty, ".html");

            UIManager.ShowSavePanel(FilterConsts.HTML_FILTER, filename, (filePath) =>
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                // Takes the text after the last '/' and before its first '.'. For
                // /tmp/report.v2.html the title is report. The title is used in both the title
                // element and the page heading.
                string title = filePath.Split(new char[] { '/' }).Last().Split(new char[] { '.' }).First();
                var rowData = new System.Collections.Generic.List<string>();
                var exportDataToHTML = new System.Collections.Generic.List<string[]>();

                StringBuilder sbData = new StringBuilder();
                StringBuilder sbContent = new StringBuilder();

                #region head

                sbData.AppendLine("<!doctype html>");
                sbData.AppendLine("<html>");
                sbData.AppendLine("<head>");
                sbData.AppendFormat("<title>{0}</title>", title);
                sbData.AppendLine("<meta charset=\"UTF-8\">");

                // The stylesheet text these calls return is placed inside the head, so the styling
                // is written into the file itself.
                string cssText = ManifestManager.PrepareCssText(ReportDescriptor.GetCssText("Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css", new Guid("{66079BB7-D174-4E0A-895B-CC9025F52975}"), true));
                sbData.Append(cssText);

                sbData.AppendLine("</head>");
                #endregion

                #region body

                sbContent.AppendLine("<div class=\"dashboard-header\">");


                // Heading block: an SVG icon, the title taken from the file name, and the fixed
                // caption Export fill the format's three slots.
                sbContent.AppendFormat("  <div class=\"image-container\">\n                            {0}\n\t                        </div>\n\t                        <span class=\"dashboard-header_title\">\n\t\t                        <span class=\"title-style\">{1}</span>\n\t\t                        <small>{2}</small>\n\t                        </span>", ImageResources.GetSvgRaw(SvgNames.Report, ImagePaletteType.ImagePaletteHostMembers), title, "Export");

                sbContent.AppendLine("\n                        </div>");

                // The rows table is written between WriteItemContentStart and WriteItemContentEnd,
                // so these two calls must stay paired around it.
                HtmlExportService.WriteItemContentStart("DataEntry", sbContent);

                int i = 0;
                Gtk.TreeIter iter = new TreeIter();

                // Walks the same top-level rows in the same column order as the CSV export.
                // rowData is reused for each row and cleared once its array copy is stored.
                while (treeViewLogs.Model.IterNthChild(out iter, i++))
                {
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 0)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 2)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 3)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 4)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 1)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 5)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 6)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 7)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 8)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 9)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 10)?.ToString() ?? string.Empty);
                    rowData.Add(treeViewLogs.Model.GetValue(iter, 11)?.ToString() ?? string.Empty);

                    exportDataToHTML.Add(rowData.ToArray());
                    // ToArray has already copied the twelve values, so clearing here does not
                    // touch stored rows. Without the clear, each row would also carry the previous
                    // rows' cells.
                    rowData.Clear();
                }

                // Header labels are given in the same order as the cell values gathered above.
                sbContent.Append(HtmlExportService.GetRowTable(new string[] {UIResources.gbMessage, UIResources.gbLogDate,
                     UIResources.gbEndDate,
                     UIResources.gbRecording,
                     UIResources.gbOnOpenComment,
                     UIResources.gbActiveTime,
                     UIResources.gbDuration,
                     UIResources.gbOnCloseComment,
                     UIResources.gbDatabaseUsername,
                     UIResources.gbUserName,
                     UIResources.gbHost,
                     UIResources.gbConnectionType }, exportDataToHTML.ToArray(), false));

                HtmlExportService.WriteItemContentEnd(sbContent);

                // The body content is kept in its own builder and appended only after the head is
                // complete.
                sbData.Append(sbContent);

                sbData.AppendLine("</html>");
                #endregion

                System.IO.File.WriteAllText(filePath, sbData.ToString());
            });
        }

        private void OnExportXml(object sender, EventArgs args)
        {
            string filename = StringUtils.ToNotNullOrEmpty(string.Empty, ".xml");

            UIManager.ShowSavePanel(FilterConsts.XML_FILTER, filename, (filePath) =>
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();

                sb.AppendLine("<?xml version='1.0' standalone='yes'?>");
                sb.AppendLine("<Data_x0020_Export>");

                int i = 0;
                Gtk.TreeIter iter = new TreeIter();

                // Each log row becomes one Table1 element with twelve child nodes named by the
                // localized column headings, in the same column order as the other exports.
                while (treeViewLogs.Model.IterNthChild(out iter, i++))
                {
                    sb.AppendLine("<Table1>");
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbMessage, treeViewLogs.Model.GetValue(iter, 0)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbLogDate, treeViewLogs.Model.GetValue(iter, 2)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbEndDate, treeViewLogs.Model.GetValue(iter, 3)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbRecording, treeViewLogs.Model.GetValue(iter, 4)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbOnOpenComment, treeViewLogs.Model.GetValue(iter, 1)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbActiveTime, treeViewLogs.Model.GetValue(iter, 5)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbDuration, treeViewLogs.Model.GetValue(iter, 6)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbOnCloseComment, treeViewLogs.Model.GetValue(iter, 7)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbDatabaseUsername, treeViewLogs.Model.GetValue(iter, 8)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbUserName, treeViewLogs.Model.GetValue(iter, 9)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbHost, treeViewLogs.Model.GetValue(iter, 10)?.ToString() ?? string.Empty));
                    sb.AppendLine(ImportExportService.GetXmlNode(UIResources.gbConnectionType, treeViewLogs.Model.GetValue(iter, 11)?.ToString() ?? string.Empty));
                    sb.AppendLine("</Table1>");
                }
                sb.AppendLine("</Data_x0020_Export>");

                System.IO.File.WriteAllText(filePath, sb.ToString());
            });
        }
    }
}
