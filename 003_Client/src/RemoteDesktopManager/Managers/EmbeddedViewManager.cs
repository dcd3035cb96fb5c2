/*
 * Tracks and hosts the embedded connection views of the main window. A view opened through Open is
 * wrapped in a TabPage, set up and connected, then appended to the shared TabContainer notebook or
 * placed in its own undocked Gtk window. It is then recorded in the children list and with
 * ThumbnailManager. The public Close overloads disconnect, terminate and close the view; the
 * private Close(TabPage) then unregisters it, detaches the page from whichever notebook holds it
 * and disposes it, after which the opened-connection list and dashboard are refreshed. The same
 * notebook also carries the dashboard, thumbnail overview and log file tabs, and TabContainer must
 * be assigned before most members run, since many dereference it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Controller;
using Client.Interfaces;
using Client.Menus;
using Client.Views.Controls;
using Client.Views.Controls.WaykNow;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using GLib;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Menu = Gtk.Menu;
using Widget = Gtk.Widget;
using Window = Gtk.Window;
using ConnectionTypeService = Daldevel.RemoteDesktopManager.Kernel.ConnectionTypeService;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class EmbeddedViewManager
    {
        /// <summary>
        /// Views that finished Setup and Connect in OpenInternal, whether tabbed or undocked;
        /// entries leave only through the private Close(TabPage). Children, HasOpenedConnections
        /// and GetEmbeddedView read from it.
        /// </summary>
        private static readonly List<IEmbeddedView> children = new List<IEmbeddedView>();
        /// <summary>
        /// Windows made for undocked or full-screen opens, each holding a Notebook with a single
        /// page; the private Close searches them to find and destroy the window owning a closing
        /// page.
        /// </summary>
        private static readonly List<Window> undockedWindows = new List<Window>();

        /// <summary>
        ///     Accessor that provide the reference to Tab Container;
        /// </summary>
        public static Notebook TabContainer { get; set; }

        /// <summary>
        ///     Gets all IEmbeddedView created
        /// </summary>
        public static IEmbeddedView[] Children
        {
            // A copy is returned, so callers can enumerate it while Close removes entries from the
            // list.
            get { return children.ToArray(); }
        }

        public static bool CanUnhideConnection(Connection connection)
        {
            return false;
        }

        /// <summary>
        ///     Gets all currently connected IEmbeddedConnectionConnected;
        /// </summary>
        public static IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected
        {
            get
            {
                List<IEmbeddedConnectionConnected> list = new List<IEmbeddedConnectionConnected>();
                // Only pages of the main notebook are scanned, so views living in undocked windows
                // are not returned, and a page counts only when it has a connection and reports
                // itself connected.
                foreach (Widget widget in TabContainer.Children)
                {
                    IEmbeddedConnectionConnected embedded = widget as IEmbeddedConnectionConnected;
                    if (embedded != null && embedded.Connection != null && embedded.IsConnected)
                        list.Add(embedded);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        ///     Gets if there currently an reference on a connected IEmbeddedView
        /// </summary>
        public static bool HasOpenedConnections
        {
            // Unlike EmbeddedConnectionsConnected, this reads the children list and so also sees
            // undocked views.
            get { return children.Any(embeddedContainer => embeddedContainer.Connected); }
        }


        public static EmbeddedThumbnailOverview ThumbnailOverview { get; private set; }

        /// <summary>
        /// Return true is the view is the thumbnail overview
        /// </summary>
        public static bool IsThumbnailOverviewVisible => TabContainer.CurrentPageWidget is EmbeddedThumbnailOverview;

        /// <summary>
        /// Non-null only between OpenDashboard and CloseDashboard; the null-conditional calls on it
        /// make dashboard refreshes a no-op while it is closed.
        /// </summary>
        private static EmbeddedDashboardView Dashboard { get; set; }
        /// <summary>
        /// Set while the log tab exists; OpenEmbeddedLogView uses it to decide between creating the
        /// tab and selecting it.
        /// </summary>
        private static EmbeddedLogFileView LogFileView { get; set; }

        /// <summary>
        ///     Close a specific IEmbeddedView
        /// </summary>
        /// <param name="view">Instance of IEmbeddedView</param>
        public static void Close(IEmbeddedView view)
        {
            if (view == null)
                return;
            // Teardown runs from the view's own disconnect through its connection result, then
            // Terminate and Close, before the page is detached.
            view.Disconnect();
            view.ConnectionResult?.Disconnect();
            view.Terminate();
            view.Close();
            // The tab page holding the view, in the main window or in an undocked (full screen) window.
            if ((view as Widget)?.Parent is TabPage page)
                Close(page);
            // Refreshing last lets the opened-connection list and dashboard drop the view that was
            // just unregistered.
            OpenedConnectionManager.UpdateOpenedConnections();
            RefreshDashboard(UIManager.FrmMain.TreeSource);
        }

        /// <summary>
        ///     Close a specific IEmbeddedView
        /// </summary>
        /// <param name="childForm">Instance of IEmbeddedView</param>
        public static void Close(IFormConnectionContainer childForm)
        {
            // A container that refuses to close is left open. Any exception during teardown is
            // logged silently, which also skips the refresh steps after the failing call.
            if (childForm == null || !childForm.CanClose)
                return;
            try
            {
                IEmbeddedView embeddedView = childForm.EmbeddedView;
                embeddedView.Disconnect();
                embeddedView.ConnectionResult?.Disconnect();
                embeddedView.Terminate();
                embeddedView.Close();
                // Pages created by OpenInternal are TabPage instances; other containers are torn
                // down but not detached.
                TabPage page = childForm as TabPage;
                if (page != null)
                    Close(page);

                OpenedConnectionManager.UpdateOpenedConnections();
                RefreshDashboard(UIManager.FrmMain.TreeSource);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Close all embedded view
        /// </summary>
        public static void CloseAllEmbeddedView()
        {
            try
            {
                // Only pages of the main notebook are closed; undocked windows are untouched. This
                // calls the private Close directly, so views are not disconnected or terminated
                // here and no refresh follows.
                foreach (Widget tabPage in TabContainer.Children)
                {
                    TabPage page = tabPage as TabPage;
                    if (page != null) Close(page);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        ///     Duplicate a connection by opening a new tab/undock window
        /// </summary>
        /// <param name="connection">Connection to duplicate</param>
        public static void Duplicate(Connection connection)
        {
            if (connection == null)
                return;
            // Connections whose type has no registered service are ignored.
            if (ConnectionTypeService.Find(connection) == null)
                return;
            // When this reaches OpenInternal, mode New makes it ignore the connection's Undocked
            // flag, so the copy opens as a tab.
            ConnectionManager.OpenConnection(connection, OpenConnectionMode.New);
        }

        /// <summary>
        ///     Focus a specific opened loaded embedded view
        /// </summary>
        /// <param name="containerViewPredicate">Predicate</param>
        /// <returns>True if one has been focused, false if none match the conditions </returns>
        public static bool FocusEmbeddedView(Predicate<IFormConnectionContainer> containerViewPredicate)
        {
            // Only main-notebook pages are tested, in tab order, and the first match is selected
            // and given focus.
            foreach (Widget tabPage in TabContainer.Children)
            {
                TabPage page = tabPage as TabPage;

                if (page != null && containerViewPredicate(page))
                {
                    int num = TabContainer.PageNum(page);
                    TabContainer.CurrentPage = num;
                    page.EmbeddedView.FocusContent();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Gets an instance of IEmbeddedView based on a connection
        /// </summary>
        /// <param name="connection">Instance of Connection</param>
        public static IEmbeddedView GetEmbeddedView(Connection connection)
        {
            if (connection == null)
                return null;
            // Views are matched by connection ID rather than by instance; when several views share
            // an ID, the earliest registered one is returned.
            return Children.FirstOrDefault(c => c.Connection != null && c.Connection.ID == connection.ID);
        }

        /// <summary>
        ///     Gets an instance of IEmbeddedView based on an EmbeddedConnectionResult
        /// </summary>
        /// <param name="embeddedConnectionResult">Instance of EmbeddedConnectionResult</param>
        /// <returns>An instance of IEmbeddedView based on a specific EmbeddedConnectionResult</returns>
        public static IEmbeddedView GetEmbeddedView(EmbeddedConnectionResult embeddedConnectionResult)
        {
            return (embeddedConnectionResult.EmbeddedContainer as IFormConnectionContainer)?.EmbeddedView;
        }


        /// <summary>
        ///     Open an embedded view (integrate).
        /// </summary>
        /// <param name="connection">Connection to open.</param>
        /// <param name="frame">Frame Control ref to integrate.</param>
        /// <param name="isConnected">Connection is connected</param>
        /// <param name="openConnectionMode">OpenConnection mode</param>
        /// <param name="undocked">Launch as undocked</param>
        /// <param name="image">Specify the image to use for the tab</param>
        /// <param name="isEmbeddedConnection">True if the connection is an embedded connection, false otherwise</param>
        /// <returns>created IForm</returns>
        public static IForm Open(Connection connection, IEmbeddedView frame, bool isConnected,
            OpenConnectionMode openConnectionMode, bool undocked, IImage image, bool isEmbeddedConnection = true)
        {
            // The disabler is disposed by the using block even when OpenInternal returns null or
            // throws.
            using (new SetControlStatesDisabler(true))
                return OpenInternal(frame, connection, isConnected, openConnectionMode, image, isEmbeddedConnection);
        }

        /// <summary>
        /// Open the focused view menu.
        /// </summary>
        public static void OpenEmbeddedMenu()
        {
            TabPage tabPage = TabContainer.CurrentPageWidget as TabPage;
            if (tabPage != null)
            {
                // An EmbeddedWaykView as the page's first child gets a WaykEmbeddedMenu; every
                // other page uses the generic EmbeddedMenu.
                if (tabPage.Children.Length > 0 && tabPage.Children[0] is EmbeddedWaykView waykView)
                {
                    new WaykEmbeddedMenu(waykView).Popup();
                    return;
                }

                new EmbeddedMenu(tabPage.EmbeddedView).Popup();
            }
        }

        /// <summary>
        /// Refresh the dashboard
        /// </summary>
        /// <param name="source">IConnectionSource</param>
        public static void RefreshDashboard(IConnectionSource source)
        {
            Dashboard?.RefreshDashboard(source);
        }

        /// <summary>
        /// Each time a connection is created or its information has been modified, this method should be called.
        /// </summary>
        public static void ConnectionDidChange(IConnectionSource source)
        {
            RefreshDashboard(source);
            UIManager.FrmMain.SetControlStates();
        }

        /// <summary>
        /// Focus the dashboard
        /// </summary>
        public static void FocusDashboard()
        {
            if (Dashboard == null)
                return;
            // The dashboard is located by type among the notebook's pages so its index can be
            // selected.
            foreach (Widget tabPage in TabContainer.Children)
            {
                EmbeddedDashboardView dashboardView = tabPage as EmbeddedDashboardView;

                if (dashboardView != null)
                {
                    int num = TabContainer.PageNum(dashboardView);
                    TabContainer.CurrentPage = num;
                    return;
                }
            }
        }

        private static void AddTab(IFormConnectionContainer form)
        {
            // Returns without adding anything when no notebook has been assigned.
            if (TabContainer == null)
                return;

            // form must be a TabPage; OpenInternal always passes one.
            TabPage tabPage = (TabPage) form;
            TabHeader tabHeader;
            // Report viewers take their icon from the report descriptor and close through
            // Close(IEmbeddedView); other views use the connection icon and close through
            // ActionManager.CloseConnection, with the connection read from the view when the
            // button is clicked.
            if (form.EmbeddedView is EmbeddedReportViewerView view)
            {
                tabHeader = new TabHeader(tabPage.Title, view.ReportDescriptor.ImageSmall, true)
                {
                    OnClose = () => Close(view)
                };
            }
            else
            {
                tabHeader = new TabHeader(tabPage.Title, form.EmbeddedView.Connection.SmallImage, true)
                {
                    OnClose = () => ActionManager.CloseConnection(form.EmbeddedView.Connection)
                };
            }

            // The host becomes the tooltip only when non-empty; the null-conditional covers views
            // without a connection.
            if (!string.IsNullOrEmpty(form.EmbeddedView.Connection?.Host))
                tabHeader.TooltipText = form.EmbeddedView.Connection.Host;

            // AppendPage returns the new page's index, which is then selected so the new tab is in
            // front.
            int index = TabContainer.AppendPage(tabPage, tabHeader);
            // Pages can be dragged out of the notebook and reordered.
            TabContainer.SetTabDetachable(tabPage, true);
            TabContainer.SetTabReorderable(tabPage, true);
            TabContainer.ShowAll();
            TabContainer.CurrentPage = index;
        }

        private static void AddUndocked(IFormConnectionContainer form, Window window)
        {
            if (TabContainer == null)
                return;

            TabPage page = (TabPage) form;
            TabHeader header;
            if (form.EmbeddedView is EmbeddedReportViewerView reportViewer)
            {
                header = new TabHeader(page.Title, reportViewer.ReportDescriptor.ImageSmall, true)
                {
                    OnClose = () => Close(reportViewer)
                };
            }
            else
            {
                header = new TabHeader(page.Title, form.EmbeddedView.Connection.SmallImage, true)
                {
                    OnClose = () => ActionManager.CloseConnection(form.EmbeddedView.Connection)
                };
            }

            if (!string.IsNullOrEmpty(form.EmbeddedView.Connection?.Host))
                header.TooltipText = form.EmbeddedView.Connection.Host;

            // Each undocked window gets a private one-page Notebook, which gives the page the same
            // closable header as in the main notebook and lets the private Close find it by
            // scanning undockedWindows.
            Notebook notebook = new Notebook();
            notebook.AppendPage(page, header);
            window.Add(notebook);
            // Whenever the window is destroyed, this handler closes the report view or the
            // connection, as the tab's close button does.
            window.Destroyed += (sender, args) =>
            {
                if (form.EmbeddedView is EmbeddedReportViewerView report)
                {
                    Close(report);
                }
                else
                {
                    ActionManager.CloseConnection(form.EmbeddedView.Connection);
                }
            };

            undockedWindows.Add(window);
            window.ShowAll();
        }

        /// <summary>
        /// Check if the connection is the current focused tab
        /// </summary>
        /// <param name="connection">Instance of Connection</param>
        /// <returns>true if the connection is focused, false otherwise</returns>
        public static bool IsConnectionFocused(Connection connection)
        {
            // Only a connected page of the main notebook counts, and the connection is compared by
            // reference, not by ID.
            IFormConnectionContainer formContainer = TabContainer.CurrentPageWidget as IFormConnectionContainer;
            if (formContainer != null && formContainer.IsConnected)
                return formContainer.EmbeddedView?.Connection == connection;
            return false;
        }

        private static void Close(TabPage embeddedContainer, bool batch = false)
        {
            if (embeddedContainer == null)
                return;

            // When the connection is running elsewhere, connection states are refreshed before the
            // page goes away.
            if (embeddedContainer.EmbeddedView.Connection != null && ConnectionStateManager.IsRunningElsewhere(embeddedContainer.EmbeddedView.Connection))
                ConnectionStateManager.RefreshConnectionStates();

            bool closed = false;
            // On failed opens from OpenInternal the view was never added, so this removal finds
            // nothing.
            children.Remove(embeddedContainer.EmbeddedView);
            foreach (Window undockedWindow in undockedWindows)
            {
                if (undockedWindow.Child is Notebook notebook && notebook.Children.Contains(embeddedContainer))
                {
                    notebook.Remove(embeddedContainer);
                    // The break right after removing is required: continuing the foreach over the
                    // modified list would throw InvalidOperationException.
                    undockedWindows.Remove(undockedWindow);
                    undockedWindow.Destroy();
                    closed = true;
                    break;
                }
            }

            // A page not found in any undocked window is assumed to be in the main notebook.
            if (!closed)
                TabContainer.Remove(embeddedContainer);
            ThumbnailManager.ViewClosed(embeddedContainer.EmbeddedView);
            embeddedContainer.IsConnected = false;
            // The page is marked disconnected and disposed only after ThumbnailManager has been
            // told the view closed.
            embeddedContainer.Dispose();
        }

        private static IForm OpenInternal(IEmbeddedView frame, Connection connection, bool isConnected, OpenConnectionMode openConnectionMode, IImage image, bool isEmbeddedConnection)
        {
            if (image == null && connection != null)
            {
                image = ImageManager.GetSmallImage(connection);
            }


            TabPage page = new TabPage(frame) { IsConnected = isConnected, OpenConnectionMode = openConnectionMode };

            // Setup and then Connect must both succeed; on either failure the page is torn down
            // and null is returned, so the view never enters children or ThumbnailManager.
            if (!frame.Setup(connection, openConnectionMode))
            {
                Close(page);
                return null;
            }

            if (!frame.Connect())
            {
                Close(page);
                return null;
            }

            // && binds tighter than ||: a window is used when the connection is marked Undocked
            // and the mode is not New, or when the mode is Undocked or Fullscreen. Example:
            // Undocked true with mode New goes to a tab; Undocked false with mode Fullscreen gets
            // a window.
            if (connection?.Undocked == true && openConnectionMode != OpenConnectionMode.New || openConnectionMode == OpenConnectionMode.Undocked || openConnectionMode == OpenConnectionMode.Fullscreen)
            {
                Window window = new Window(page.EmbeddedView?.Connection?.Name ?? string.Empty);
                // Full-screen or Auto screen size, a full-screen display mode, or Fullscreen mode
                // maximizes the window; otherwise it opens at 800 by 600. With a null connection
                // the window is never maximized, even in Fullscreen mode.
                if (connection != null && (connection.ScreenSize == ScreenSize.Fullscreen || openConnectionMode == OpenConnectionMode.Fullscreen || connection.ScreenSize == ScreenSize.Auto || connection.DisplayMode == ConnectionDisplayMode.FullScreen))
                {
                    window.Maximize();
                    window.ShowAll();
                }
                else
                    window.SetDefaultSize(800,600);

                AddUndocked(page, window);
            }
            else
            {
                AddTab(page);
            }

            // Registration happens only after the page has been placed in a tab or window.
            children.Add(frame);
            ThumbnailManager.ViewOpened(frame);
            return page;
        }

        /// <summary>
        /// Close the embedded dashboard
        /// </summary>
        public static void CloseDashboard()
        {
            // Clearing the field makes RefreshDashboard, SetControlStates and FocusDashboard
            // no-ops until OpenDashboard runs again.
            TabContainer.Remove(Dashboard);
            Dashboard = null;
        }

        /// <summary>
        /// Close the embedded thumbnail view
        /// </summary>
        public static void CloseThumbnailOverview()
        {
            // Unlike the dashboard, the overview widget is also destroyed before the property is
            // cleared.
            TabContainer.Remove(ThumbnailOverview);
            ThumbnailOverview.Destroy();
            ThumbnailOverview = null;
        }

        /// <summary>
        /// Open the embedded dashboard
        /// </summary>
        public static void OpenDashboard()
        {
            // A new dashboard view replaces the field on each call and is appended at the end of
            // the notebook.
            Dashboard = new EmbeddedDashboardView();
            string tabTitle = UIResources.gbDashboard;
            TabContainer?.AppendPage(Dashboard, new TabHeader(tabTitle, ImageResources.RibbonDashboardSmall, false));
            TabContainer?.ShowAll();
        }

        /// <summary>
        /// Open the embedded thumbnail view
        /// </summary>
        public static void OpenThumbnailOverview()
        {
            ThumbnailOverview = new EmbeddedThumbnailOverview();
            string tabTitle = UIResources.gbThumbnailsOverview;
            // Inserted at index 1, directly after the notebook's first page.
            TabContainer.InsertPage(ThumbnailOverview, new TabHeader(tabTitle, ImageResources.RibbonThumbnailsSmall, false), 1);
            TabContainer?.ShowAll();
        }

        /// <summary>
        /// Open the embedded log view
        /// </summary>
        public static void OpenEmbeddedLogView()
        {
            // The log view is created once; later calls only select its existing tab.
            if (LogFileView == null)
            {
                LogFileView = new EmbeddedLogFileView();
                // Its close button runs CloseEmbeddedLogsView, which removes and destroys the view
                // and clears the field so the next call creates it again.
                TabHeader tabHeader = new TabHeader(UIResources.butApplicationLogs, ImageResources.RibbonViewApplicationLogSmall, true) { OnClose = CloseEmbeddedLogsView };
                TabContainer.InsertPage(LogFileView, tabHeader, 1);
                TabContainer?.ShowAll();
                TabContainer.CurrentPage = 1;
            }
            else
            {
                foreach (Widget tabPage in TabContainer.Children)
                {
                    if (tabPage is EmbeddedLogFileView)
                    {
                        int num = TabContainer.PageNum(tabPage);
                        TabContainer.CurrentPage = num;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// SetControlStates implementation
        /// </summary>
        public static void SetControlStates()
        {
            // Forwards to the dashboard only while it is open.
            Dashboard?.SetControlStates();
        }

        private static void CloseEmbeddedLogsView()
        {
            TabContainer?.Remove(LogFileView);
            LogFileView.Destroy();
            LogFileView = null;
        }
    }
}
