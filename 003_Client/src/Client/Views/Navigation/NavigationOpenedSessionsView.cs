/*
 * Lists the sessions that OpenedConnectionManager reports as open and offers a right-click menu
 * for the selected one. RefreshOpenedSessions rebuilds the rows from scratch. It runs on demand,
 * from the menu's Refresh callback, when the source combo picks Local, and on timer ticks while
 * the UI is in normal view mode.
 */
using System;
using System.Timers;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Client.Menus;

namespace Client.Views.Navigation
{
    
    public partial class NavigationOpenedSessionsView : Box
    {
        /// <summary>
        /// Rows are appended as (icon, title, start time, status icon, 10, session), so index 5
        /// holds the OpenedConnection.
        /// </summary>
        private const int LIST_COLUMN_CONNECTION = 5;

        private const int CB_COLUMN_VALUE = 1;

        public bool AutoRefresh
        {
            get { return tmRefresh.Enabled; }
            set
            {
                // Each assignment stops the timer and reads the interval again from
                // OpenedConnectionAutoRefreshInterval, so a changed option applies the next time
                // AutoRefresh is set.
                tmRefresh.Stop();
                tmRefresh.Enabled = value;
                tmRefresh.Interval = OptionManager.Options.OpenedConnectionAutoRefreshInterval;
            }
        }

        public NavigationOpenedSessionsView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationOpenedSessionsView")) { }
        
        [Builder.Object] readonly ComboBox cbConnectionSource;
        [Builder.Object] readonly TreeView connectionList;

        private readonly Timer tmRefresh;
        
        public void RefreshOpenedSessions()
        {
            LoadLocalOpenedConnections();
        }

        private OpenedConnection GetCurrentConnection()
        {
            // Returns null when no row is selected, and the right-click menu receives that null as
            // it is.
            if (connectionList.Selection.GetSelected(out var model, out var iter))
                return (OpenedConnection)model.GetValue(iter, LIST_COLUMN_CONNECTION);
            return null;
        }
        
        private void LoadLocalOpenedConnections()
        {
            ListStore store = connectionList.Model as ListStore;
            if (store == null) return;

            store.Clear();
            foreach (OpenedConnection conn in OpenedConnectionManager.OpenedConnections)
            {
                // A quick connect session, or one left open from another data source, has no entry in this vault.
                Connection cnx = ConnectionManager.FindConnection(conn.ConnectionID);
                // When no connection is found, the icon cell is null. The start time is formatted
                // with the invariant culture, so the text does not change with the user's locale.
                store.AppendValues(
                    cnx?.LargeImage.ToPixbuf(),
                    conn.Title,
                    conn.StartTime.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ImageResources.StatusEmbeddedSmall.ToPixbuf(),
                    10,
                    conn
                );
            }
        }
        
        private void OnButtonReleased(object sender, ButtonReleaseEventArgs arg)
        {
            // GDK numbers the secondary (normally right) mouse button 3.
            if (arg.Event.Button == 3)
            {
                OpenedSessionMenu menu = new OpenedSessionMenu(GetCurrentConnection())
                {
                    Refresh = OnRefresh
                };
                menu.Popup();
            }
        }

        private void OnRefresh()
        {
            RefreshOpenedSessions();
        }

        private void OnSourceChanged(object sender, System.EventArgs args)
        {
            if (!cbConnectionSource.GetActiveIter(out TreeIter iter))
                return;

            Daldevel.RemoteDesktopManager.OpenedConnectionSource source = (Daldevel.RemoteDesktopManager.OpenedConnectionSource)
                cbConnectionSource.Model.GetValue(iter, CB_COLUMN_VALUE);
            
            // Only the Local source reloads the list; any other source leaves the rows unchanged.
            if (source == Daldevel.RemoteDesktopManager.OpenedConnectionSource.Local)
                LoadLocalOpenedConnections();
        }
        
        private void tmRefresh_Tick(object sender, EventArgs e)
        {
            // Ticks outside ViewMode.Normal are skipped. The timer is switched off around the
            // ThreadManager.Invoke call and switched on again after it.
            if (UIManager.ViewMode != ViewMode.Normal)
                return;

            tmRefresh.Enabled = false;
            ThreadManager.Invoke(RefreshOpenedSessions, false, false);
            tmRefresh.Enabled = true;
        }
    }
}
