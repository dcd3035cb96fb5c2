/*
 * Hosts the secondary dashboard tabs: a WebKit view for the connection or root overview and a box
 * for the connection log list, each added only when its option is in the list passed in.
 * LoadConnectionViews is the entry point after construction and refreshes the HTML and log panes
 * for the selected connection. The root overview is drawn first from a quick render and may then
 * be replaced from a background pass. Navigation clicks in the page that target an internal URI
 * are routed to NavigationInternalManager.
 */
using Client.Controls;
using Client.Enums;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Views.Dashboard
{
    public class DashboardSecondaryView : Box
    {
        [Builder.Object] private readonly Notebook notebookViews;

        private readonly Box boxLogs = new Box(Orientation.Vertical, 0);

        private readonly WebView webView;
        private ConnectionLogListView frameLogs;

        private readonly List<DashboardViewsOption> dashboardViews;
        /// <summary>
        /// Fixes tab order: pages are appended in this sequence whatever the order of the caller's
        /// list, and options other than the two overviews and LOGS add no page here.
        /// </summary>
        private readonly List<DashboardViewsOption> orderedDashboardViews = new List<DashboardViewsOption>()
        {
            DashboardViewsOption.ENTRIES,
            DashboardViewsOption.PASSWORD_LIST,
            DashboardViewsOption.OVERVIEW,
            DashboardViewsOption.ROOT_OVERVIEW,
            DashboardViewsOption.DOCUMENTATION,
            DashboardViewsOption.ATTACHMENTS,
            DashboardViewsOption.REFERENCED_BY,
            DashboardViewsOption.MACRO_SCRIPT_TOOLS,
            DashboardViewsOption.MANAGEMENT_TOOLS,
            DashboardViewsOption.ASSET,
            DashboardViewsOption.LOGS,
            DashboardViewsOption.RECORDINGS,
            DashboardViewsOption.PERMISSIONS
        };

        public DashboardSecondaryView(List<DashboardViewsOption> dashboardViews) : this(dashboardViews, BuilderHelper.CreateBuilder("Views.Dashboard.DashboardSecondaryView"))
        {
        }

        /// <summary>
        /// The builder's MainView object supplies the native handle, and Autoconnect must run
        /// before the loop below because it fills notebookViews.
        /// </summary>
        private DashboardSecondaryView(List<DashboardViewsOption> dashboardViews,  Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            this.Translate();

            this.dashboardViews = dashboardViews;

            var handle = WebView.NewWebView();
            webView = new WebView(handle, WebView.webview_get_view(handle)){Expand = true };
            webView.OnDecidePolicyHandler += WebViewOnOnDecidePolicyHandler;

            foreach (var item in orderedDashboardViews)
            {
                if (dashboardViews.Contains(item))
                {
                    switch (item)
                    {
                        case DashboardViewsOption.OVERVIEW:
                        case DashboardViewsOption.ROOT_OVERVIEW:
                            notebookViews.AppendPage(webView, new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbOverview));
                            break;
                        case DashboardViewsOption.LOGS:
                            notebookViews.AppendPage(boxLogs, new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbLogs));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returning true tells WebKit the decision was handled, so an internal link is navigated
        /// inside the application instead of loading in the page; every other case returns false
        /// and WebKit applies its default. Only navigation actions are examined, so other policy
        /// decision types pass straight through.
        /// </summary>
        private bool WebViewOnOnDecidePolicyHandler(IntPtr view, IntPtr decision, WebView.WebKitPolicyDecisionType type)
        {
            if (type != WebView.WebKitPolicyDecisionType.WEBKIT_POLICY_DECISION_TYPE_NAVIGATION_ACTION)
            {
                return false;
            }

            var url = webView.GetDecisionUri(decision);
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            var uri = new Uri(url);

            if (!NavigationInternalManager.IsInternal(uri))
            {
                return false;
            }

            NavigationInternalManager.Navigate(uri);
            return true;
        }

        /// <summary>
        /// Logs are skipped for a null connection, while the overview still runs and blanks the
        /// page; the root overview does not use the connection at all.
        /// </summary>
        public void LoadConnectionViews(Connection connection)
        {
            if (dashboardViews.Contains(DashboardViewsOption.OVERVIEW))
            {
                LoadConnectionOverview(connection);
            }

            if (dashboardViews.Contains(DashboardViewsOption.ROOT_OVERVIEW))
            {
                LoadRootOverview();
            }

            if (connection != null && dashboardViews.Contains(DashboardViewsOption.LOGS))
            {
               LoadConnectionLogs(connection);
            }
        }

        /// <summary>
        /// A new log view is built on each call and anything already in boxLogs is removed, so the
        /// tab holds a single list for the current connection.
        /// </summary>
        private void LoadConnectionLogs(Connection connection)
        {
            frameLogs = new ConnectionLogListView(connection);
            foreach (Widget widget in boxLogs)
            {
                boxLogs.Remove(widget);
            }

            boxLogs.Add(frameLogs);
        }


        private void LoadConnectionOverview(Connection connection)
        {
            if (connection == null)
            {
                webView.Open("about:blank");
                return;
            }
            // Classic layout is used unless the user turned off the classic overview, in which
            // case NovaDark; appearance is Dark for both the Dark and System themes and Light
            // otherwise.
            var mode = HtmlExportMode.Classic;

            if (!OptionManager.Options.UseClassicDashboardOverview)
            {
                mode = HtmlExportMode.NovaDark;
            }

            var appearance = HtmlExportAppearance.Light;

            if (OptionManager.Options.LinuxTheme == LinuxUITheme.Dark || OptionManager.Options.LinuxTheme == LinuxUITheme.System)
            {
                appearance = HtmlExportAppearance.Dark;
            }

            var param = new HtmlExportParameters() { Mode = mode, ShowState = true, Appearance = appearance };

            try
            {
                string html = HtmlExportManager.Export(new List<Connection> { connection }, connection.NameExpanded, param);

                // Variable replacement uses the object Clone returns with password variables
                // disallowed, and the flag is set on that object, not through the reference the
                // caller passed in.
                connection = connection.Clone(false, true);

                connection.AllowPasswordVariable = false;
                // Don't replace the variables when it's a password list
                if (connection.ConnectionType != ConnectionType.SecureNote || connection.DataEntry.ConnectionTypes.All(info => info.DataEntryConnectionType != DataEntryConnectionType.PasswordList) || connection.DataEntry.SecureNoteType != SecureNoteType.Standard)
                {
                    html = VariableManager.ReplaceVariables(html, connection, PromptMode.Auto, true);
                }

                webView.LoadHtml(html);
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                webView.Open("about:blank");
            }
        }

        private void LoadRootOverview()
        {
            // The render with false is shown at once; the background pass below may replace it
            // with the render made with true.
            var html = RootDashboardOverviewManager.GenerateHtml(false);
            webView.LoadHtml(html);

            // The fuller render is started through ThreadManager.Execute so this method returns
            // after the first page is loaded.
            ThreadManager.Execute(LoadRootDashboardOverviewAsync);
        }

        private void LoadRootDashboardOverviewAsync()
        {

            // The second render runs only for a data source that supports PAM approval and is
            // logged in; otherwise the first render stays on screen.
            if (DataSourceManager.DataSource.SupportPAMApproval && DataSourceManager.DataSource.IsLogged)
            {
                // Disposing the stopwatch at the end of the block ends the timing of the full
                // render and hand-off, reported at Warning level.
                using (var overviewProfiler = DebugStopwatchManager.Create("RootDashboardOverviewManager.LoadRootDashboardOverViewAsync - Full Load", true, ProfilerLevel.Warning))
                {
                    var html = RootDashboardOverviewManager.GenerateHtml(true);

                    // The page load is handed to ThreadManager.Invoke rather than called directly
                    // from this method, which runs through ThreadManager.Execute.
                    ThreadManager.Invoke(() =>
                    {
                        webView.LoadHtml(html);
                    }, false, false);
                }

            }
        }

    }
}
