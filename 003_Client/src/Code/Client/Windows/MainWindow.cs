/*
 * A GTK main window loaded from a builder definition that implements the main-form contract for
 * the rest of the client. Its navigation panel holds a stack of connection views that are created
 * on first use. Most selection and query members pick a view by UIManager.ViewMode: PersonalVault
 * goes to the personal tree and every other mode goes to the main vault tree. Typing in the search
 * entry stores Filter and restarts a 500 ms timer whose tick runs ApplyFilter. SetControlStates is
 * held off by a counter that DisableSetControlStates and EnableSetControlStates raise and lower in
 * pairs.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Menus;
using Client.Objects;
using Client.Views;
using Client.Views.Controls;
using Client.Views.Navigation;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager.Kernel;
using Drag = Gtk.Drag;

namespace Client.Windows
{
    public partial class MainWindow : BaseWindow, ILinuxMainForm
    {
        /// <summary>
        /// Buttons whose state SetControlState recomputes from the current TreeSource each time
        /// RefreshActionButtons runs; the constructor registers the lock and quick-connect buttons
        /// here.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();
        /// <summary>
        /// Packed into headerBox by the constructor; Lock, Unlock, OnToggleTopPane and
        /// RestoreLayout change its sensitivity or visibility.
        /// </summary>
        private readonly MainMenu mainMenu = new MainMenu();

        /// <summary>
        /// The [Builder.Object] fields are filled by builder.Autoconnect in the constructor and
        /// stay null until that call.
        /// </summary>
        [Builder.Object] private readonly Button butLockApplication;

        [Builder.Object] private readonly RadioButton butNavFavorites;

        [Builder.Object] private readonly RadioButton butNavMRU;

        [Builder.Object] private readonly RadioButton butNavMyVault;

        [Builder.Object] private readonly RadioButton butNavOpenedSessions;

        [Builder.Object] private readonly RadioButton butNavVault;
        [Builder.Object] private readonly ToggleButton butToggleMenu;
        [Builder.Object] private readonly Button butQuickConnect;
        [Builder.Object] private readonly Notebook tabContainer;
        [Builder.Object] private readonly Box headerBox;
        [Builder.Object] private readonly Stack mainStack;
        [Builder.Object] private readonly Box navigationPanel;
        [Builder.Object] private readonly Stack navigationStack;
        [Builder.Object] private readonly Entry txtSearchEntry;
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Button butSearchMenu;

        /// <summary>
        /// Drop target that accepts only "text/uri-list" data, and only from other applications
        /// (TargetFlags.OtherApp); 2 is the info value passed along with a matching drop.
        /// </summary>
        private readonly TargetEntry[] targetsOtherApp = new[]
        {
            new TargetEntry("text/uri-list", TargetFlags.OtherApp, 2u)
        };

        /// <summary>
        /// Debounce timer for the search entry. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so the tick hands ApplyFilter to ThreadManager.Invoke rather than calling it
        /// directly.
        /// </summary>
        private readonly System.Timers.Timer searchTimer;
        private NavigationConnectionTreeView connectionTreeView;
        /// <summary>
        /// Nesting depth of DisableSetControlStates calls; SetControlStates does nothing while it
        /// is above zero.
        /// </summary>
        private int disableSetControlStatesCount;
        /// <summary>
        /// Each navigation view stays null until its OnNav method first adds it to navigationStack,
        /// which is why many members below reach these fields through ?. only.
        /// </summary>
        private NavigationOpenedSessionsView openedSessionsView;
        private NavigationPersonalConnectionTreeView personalConnectionTreeView;
        private NavigationFavoritesConnectionTreeView navigationFavoritesView;
        private LockedScreenView lockedScreenView;

        public MainWindow() : this(BuilderHelper.CreateBuilder("Windows.MainWindow"))
        {
            
        }

        /// <summary>
        /// The managed window wraps the native handle of the builder's "MainWindow" object, so the
        /// widgets from the definition and this instance are the same window.
        /// </summary>
        private MainWindow(Builder builder) : base(builder.GetObject("MainWindow").Handle)
        {
            // Has to run first: every later step in the constructor uses fields that Autoconnect
            // fills.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.headerBox.PackStart(this.mainMenu, false, true, 0);
            // The notebook is handed to EmbeddedViewManager before OpenDashboard is called, and
            // the window registers itself with UIManager after that.
            EmbeddedViewManager.TabContainer = this.tabContainer;
            EmbeddedViewManager.OpenDashboard();

            UIManager.FrmMain = this;
            MainFormManager.CheckRegistration();

            // The startup update check runs only when checking at startup is on and auto-update is
            // not disabled.
            if (OptionManager.Options.CheckForUpdateAtStartup && !OptionManager.Options.DisableAutoUpdate)
                UpdateService.CheckForUpdateAsync(true, true);

            UIService.MainFormReady = true;

            this.searchTimer = new System.Timers.Timer(500);
            this.searchTimer.Elapsed += this.SearchTimer_Tick;

            // Each ActionButton is tied to a shared state object from ActionStateManager, which
            // RefreshActionButtons later evaluates against the current tree.
            this.actionButtons.Add(new ActionButton(this.butLockApplication, true) {ActionState = ActionStateManager.LockApplicationState});
            this.actionButtons.Add(new ActionButton(this.butQuickConnect, true) { ActionState = ActionStateManager.ShowQuickConnectState });

            UIManager.ViewMode = ViewMode.Vault;

            // RestoreLayout is queued through ThreadManager.Push rather than run inline, so it
            // runs after the constructor has finished.
            ThreadManager.Push(RestoreLayout, 100);

            // If the lock service is already locked at startup, the lock screen is shown at once.
            if (LockService.IsLocked)
                Lock();

            // Files dropped on the window go to ImportExportManager. DestSet makes the whole
            // window a drop target for targetsOtherApp and lists every drag action.
            this.DragDataReceived += ImportExportManager.ImportDropppedFiles;
            Drag.DestSet(this, DestDefaults.All, this.targetsOtherApp, DragAction.Default | DragAction.Copy | DragAction.Move | DragAction.Link | DragAction.Private | DragAction.Ask);
        }

        #region IForm
        public IForm ActiveMdiChild { get; }
        public bool IsMinimised { get; }
        public IEnumerable<IForm> MdiChildren { get; }
        #endregion

        #region IMainForm
        #region Properties
        /// <summary>
        /// Pattern shared by the properties below: PersonalVault reads the personal tree, while
        /// Vault, Favorites and OpenedSessions all read the main vault tree. The result is null if
        /// the chosen view has not been created yet.
        /// </summary>
        public Connection CurrentConnection
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.CurrentConnection;

                    default:
                        return this.connectionTreeView?.ConnectionTree.CurrentConnection;
                }
            }
        }

        public Connection[] CurrentConnections { get; }

        public Connection[] CurrentConnectionsWithGroups
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups;

                    default:
                        return this.connectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups;
                }
            }
        }

        public Connection CurrentConnectionWithGroup
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.CurrentConnectionWithGroup;

                    default:
                        return this.connectionTreeView?.ConnectionTree.CurrentConnectionWithGroup;
                }
            }
        }

        public Connection CurrentFocusedConnection
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.CurrentFocusedConnection;

                    default:
                        return this.connectionTreeView?.ConnectionTree.CurrentFocusedConnection;
                }
            }
        }

        public string CurrentGroup
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.CurrentGroup;

                    default:
                        return this.connectionTreeView?.ConnectionTree.CurrentGroup;
                }
            }
        }

        public Connection CurrentGroupConnection
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.CurrentGroupConnection;

                    default:
                        return this.connectionTreeView?.ConnectionTree.CurrentGroupConnection;
                }
            }
        }

        /// <summary>
        /// ?? false turns a view that has not been created yet into "not selected".
        /// </summary>
        public bool IsConnectionRootSelected
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.IsConnectionRootSelected ?? false;

                    default:
                        return this.connectionTreeView?.ConnectionTree.IsConnectionRootSelected ?? false;
                }
            }
        }

        /// <summary>
        /// True while at least one DisableSetControlStates call has not yet been matched by
        /// EnableSetControlStates.
        /// </summary>
        protected bool IsDisableSetControlStates => this.disableSetControlStatesCount > 0;

        public bool IsGroupSelected
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree.IsGroupSelected ?? false;

                    default:
                        return this.connectionTreeView?.ConnectionTree.IsGroupSelected ?? false;
                }
            }
        }

        public ConnectionRootType RootType { get; }
        #endregion

        public void NotifyCurrentConnectionListChanged()
        {
        }

        /// <summary>
        /// Both refresh entry points share RefreshViewBase; checkOnline is passed through
        /// unchanged.
        /// </summary>
        public void RefreshView(bool checkOnline)
        {
            this.RefreshViewBase(checkOnline);
        }

        public void RefreshViewChangeRepository(bool checkOnline)
        {
            this.RefreshViewBase(checkOnline);
        }

        /// <summary>
        /// Saves the main vault tree in every mode, and needs connectionTreeView to exist.
        /// </summary>
        public void SaveTreeState()
        {
            this.connectionTreeView.ConnectionTree.SaveTreeState();
        }

        public Gdk.Window GetMainWindow()
        {
            return this.Window;
        }

        /// <summary>
        /// Sends the selection to the tree for the current mode; nothing happens if that view has
        /// not been created.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView?.ConnectionTree.SelectConnection(connection, extendSelection);
                    break;

                default:
                    this.connectionTreeView?.ConnectionTree.SelectConnection(connection, extendSelection);
                    break;
            }
        }

        /// <summary>
        /// Calls the two-argument overload with extendSelection set to false.
        /// </summary>
        public void SelectConnection(Connection connection)
        {
            this.SelectConnection(connection, false);
        }

        public void SelectConnections(Connection[] connections, bool includeGroups = false)
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView?.ConnectionTree.SelectConnections(connections, includeGroups);
                    break;

                default:
                    this.connectionTreeView?.ConnectionTree.SelectConnections(connections, includeGroups);
                    break;
            }
        }

        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView?.ConnectionTree.SelectGroup(groupName, connectionRootType);
                    break;

                default:
                    this.connectionTreeView?.ConnectionTree.SelectGroup(groupName, connectionRootType);
                    break;
            }
        }

        /// <summary>
        /// Flips the navigation panel's visibility; RestoreLayout calls it to hide the panel when
        /// ShowSessionSectionPane is off.
        /// </summary>
        public void ToggleNavigation()
        {
            this.navigationPanel.Visible = !this.navigationPanel.Visible;
        }
        #endregion

        #region IFilter
        /// <summary>
        /// Filter is set from the search entry's text by OnSearchChanged; FilterText only reads it
        /// back.
        /// </summary>
        public string FilterText => this.Filter;

        public string Filter { get; set; }
        #endregion

        public ITreeConnectionSource CurrentAllConnectionTree { get; }

        public bool ExecutingFirstLoad { get; set; }

        /// <summary>
        /// The tree that RefreshActionButtons evaluates; it is null when the view for the current
        /// mode has not been created.
        /// </summary>
        public ITreeConnectionSource TreeSource
        {
            get
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        return this.personalConnectionTreeView?.ConnectionTree;

                    default:
                        return this.connectionTreeView?.ConnectionTree;
                }
            }
        }

        #region IMainForm
        /// <summary>
        /// The tree state is saved only when no filter was applied before, unless smart auto-expand
        /// is disabled. Example: typing "db" from empty saves the expansion state, while "dbx"
        /// after "db" does not, so clearing the filter in Vault mode restores the expansion from
        /// before "db".
        /// </summary>
        public void ApplyFilter()
        {
            if (string.IsNullOrEmpty(FilterManager.LastAppliedFilter) || OptionManager.Options.DisableSmartAutoExpandFilter)
                this.SaveTreeState();

            // Only Vault restores the tree state when the filter is cleared; OpenedSessions has no
            // branch and is not filtered here.
            switch (UIManager.ViewMode)
            {
                case ViewMode.Vault:
                    this.connectionTreeView.ConnectionTree.ApplyFilter(this.FilterText);
                    if (string.IsNullOrEmpty(this.Filter))
                    {
                        this.connectionTreeView.ConnectionTree.LoadTreeState();
                        // When nothing is selected after the state is restored, the selection is
                        // cleared and the saved selection is reloaded.
                        if (connectionTreeView.ConnectionTree.CurrentSelection.Length == 0)
                        {
                            this.connectionTreeView.ConnectionTree.Selection.UnselectAll();
                            this.connectionTreeView.ConnectionTree.LoadSelectionState();
                        }
                    }
                    break;

                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView.ConnectionTree.ApplyFilter(this.FilterText);
                    break;

                // The favorites list is rebuilt before filtering, so an empty filter leaves the
                // full list with no ApplyFilter call.
                case ViewMode.Favorites:
                    this.navigationFavoritesView.LoadFavoriteConnections();
                    if (!string.IsNullOrEmpty(this.Filter))
                        this.navigationFavoritesView.ConnectionTree.ApplyFilter(this.FilterText);
                    break;
            }

            // Runs for every mode on the main vault tree, and LastAppliedFilter is updated last so
            // the next call can compare against it.
            this.connectionTreeView.ConnectionTree.ScrollToSelectedConnection();
            FilterManager.LastAppliedFilter = this.Filter;
        }

        public void DisableSetControlStates()
        {
            this.disableSetControlStatesCount++;
        }

        /// <summary>
        /// Example: two Disable calls raise the counter to 2; the first Enable drops it to 1 and
        /// does nothing, and the second drops it to 0 and runs SetControlStates. An unmatched
        /// Enable would give -1, which is clamped back to 0.
        /// </summary>
        public void EnableSetControlStates(bool shouldSetControlStates = true)
        {
            this.disableSetControlStatesCount--;

            if (this.disableSetControlStatesCount <= 0)
            {
                this.disableSetControlStatesCount = 0;
                if (shouldSetControlStates)
                    this.SetControlStates();
            }
        }

        /// <summary>
        /// Loads the full ConnectionManager.Connections list into the main vault tree; saveState is
        /// passed through.
        /// </summary>
        public void LoadAllConnectionView(bool saveState)
        {
            this.connectionTreeView.ConnectionTree.LoadConnectionList(ConnectionManager.Connections, saveState);
        }

        /// <summary>
        /// The lock screen is created and added as "LockScreen" only the first time. Header
        /// controls are made insensitive before the stack slides to it, and Unlock reverses each of
        /// these steps.
        /// </summary>
        public void Lock()
        {
            if (this.lockedScreenView == null)
            {
                this.lockedScreenView = new LockedScreenView();
                this.mainStack.AddNamed(this.lockedScreenView, "LockScreen");
            }
            
            this.butLockApplication.Sensitive = false;
            this.butQuickConnect.Sensitive = false;
            this.butToggleMenu.Sensitive = false;
            this.mainMenu.Sensitive = false;
            this.mainStack.SetVisibleChildFull("LockScreen", StackTransitionType.SlideUp);
        }

        /// <summary>
        /// The tree is reloaded only when RefreshConnections returns true. A GoOfflineException is
        /// logged at debug level and swallowed, and any other exception reaches the caller.
        /// </summary>
        public void RefreshAllConnectionView(bool saveState, bool checkOnline)
        {
            try
            {
                if (ConnectionManager.RefreshConnections())
                {
                    ConnectionStateManager.RefreshConnectionStates();
                    this.LoadAllConnectionView(saveState);
                }
            }
            catch (GoOfflineException ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
        }

        /// <summary>
        /// Both calls go to the main vault view and need it to exist.
        /// </summary>
        public void RefreshDataSources()
        {
            this.connectionTreeView.RefreshDataSources();
            this.connectionTreeView.RefreshRepositories(false);
        }

        public void RefreshDashboard()
        {
            EmbeddedViewManager.RefreshDashboard(this);
        }

        public void RefreshRepositories()
        {
            this.connectionTreeView.RefreshRepositories(false);
        }

        public void RefreshSelectedDataSource()
        {
            this.connectionTreeView.ChangeDatasource();
        }

        /// <summary>
        /// Resets the window to 1024 by 890 and moves the split divider to 0.
        /// </summary>
        public void ReinitializeWindow()
        {
            this.Window.Resize(1024, 890);
            this.splitView.Position = 0;
        }

        /// <summary>
        /// Stores the same three values that RestoreLayout reads back from LayoutManager.
        /// </summary>
        public void SaveLayout()
        {
            LayoutManager.SaveLayout(new LayoutInfo
            {
                WindowWidth = Window.Width,
                WindowHeight = Window.Height,
                SplitViewDividerX = this.splitView.Position
            });
        }

        /// <summary>
        /// An unknown id leaves the current data source unchanged and refreshes nothing.
        /// </summary>
        public void SelectDataSource(Guid dataSourceId)
        {
            var dataSource = DataSourceManager.FindDataSource(dataSourceId);

            if (dataSource == null)
                return;

            ConnectionManager.DataSource = dataSource;
            this.RefreshSelectedDataSource();
        }

        /// <summary>
        /// Returns at once while suppressed by the counter. The MyVault button is shown only when a
        /// data source exists and private connections are supported. Action buttons are refreshed
        /// against the current mode's tree before any fallback to Vault.
        /// </summary>
        public void SetControlStates()
        {
            if (this.IsDisableSetControlStates)
                return;

            this.mainMenu?.SetControlStates();
            EmbeddedViewManager.SetControlStates();
            this.butNavMyVault.Visible = DataSourceManager.DataSource != null && PrivateConnectionManager.IsSupported;

            this.RefreshActionButtons();

            if (!this.butNavMyVault.Visible && UIManager.ViewMode == ViewMode.PersonalVault)
                UIManager.ViewMode = ViewMode.Vault;
        }

        /// <summary>
        /// Switches back to the "MainView" stack child and re-enables the header controls; it
        /// returns true in every case.
        /// </summary>
        public bool Unlock()
        {
            this.mainStack.SetVisibleChildFull("MainView", StackTransitionType.SlideDown);

            this.butLockApplication.Sensitive = true;
            this.butQuickConnect.Sensitive = true;
            this.butToggleMenu.Sensitive = true;
            this.mainMenu.Sensitive = true;

            return true;
        }

        /// <summary>
        /// The main vault tree is updated first, and RefreshOtherViews then reloads the
        /// opened-sessions or personal view if one of those modes is current.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            this.connectionTreeView.ConnectionTree.UpdateConnectedConnection(id, groupName, remoteAppName);
            this.RefreshOtherViews();
        }

        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            this.connectionTreeView.ConnectionTree.UpdateDisconnectedConnection(id, groupName, remoteAppName);
            this.RefreshOtherViews();
        }

        /// <summary>
        /// Lazy creation shared by the OnNav view methods: each view is added once under its type's
        /// full name, and that same name is later used to make it visible.
        /// </summary>
        public void OnNavFavoritesConnection()
        {
            if (this.navigationFavoritesView == null)
            {
                this.navigationFavoritesView = new NavigationFavoritesConnectionTreeView();
                this.navigationStack.AddNamed(this.navigationFavoritesView, this.navigationFavoritesView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.navigationFavoritesView.GetType().ToString(), StackTransitionType.None);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only OpenedSessions and PersonalVault are reloaded here; other modes are left as they
        /// are, and the view for the current mode must already exist.
        /// </summary>
        protected void RefreshOtherViews()
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.OpenedSessions:
                    this.RefreshOpenedConnectionView(true);
                    break;

                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView.LoadPersonalConnections();
                    break;
            }
        }

        private void OnTabClicked(object sender, ButtonReleaseEventArgs args)
        {
            // GTK numbers the right mouse button 3.
            if (args.Event.Button != 3) // RightMouseButton
                return;

            EmbeddedViewManager.OpenEmbeddedMenu();
        }

        private void OnNavFavorites(object sender, EventArgs args)
        {
            var radioButton = sender as RadioButton;
            // A radio group emits Toggled for the button being turned off as well as the one
            // turned on. The Active check skips the first, and the ViewMode check skips
            // re-entering the current mode.
            if (radioButton == null || !radioButton.Active || UIManager.ViewMode == ViewMode.Favorites)
                return;

            UIManager.ViewMode = ViewMode.Favorites;
        }

        private void OnNavOpenedSessions(object sender, EventArgs args)
        {
            var radioButton = sender as RadioButton;
            if (radioButton == null || !radioButton.Active || UIManager.ViewMode == ViewMode.OpenedSessions)
                return;

            // The search menu is disabled in opened-sessions mode, and the vault handlers enable
            // it again.
            this.butSearchMenu.Sensitive = false;
            UIManager.ViewMode = ViewMode.OpenedSessions;
        }

        private void OnNavOpenedSessions()
        {
            if (this.openedSessionsView == null)
            {
                this.openedSessionsView = new NavigationOpenedSessionsView();
                this.navigationStack.AddNamed(this.openedSessionsView, this.openedSessionsView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.openedSessionsView.GetType().ToString(), StackTransitionType.None);
        }

        private void OnNavPersonalVault(object sender, EventArgs args)
        {
            var radioButton = sender as RadioButton;
            if (radioButton == null || !radioButton.Active || UIManager.ViewMode == ViewMode.PersonalVault)
                return;

            // Clearing the entry raises OnSearchChanged, which empties Filter before the mode
            // changes.
            this.txtSearchEntry.Text = string.Empty;
            this.butSearchMenu.Sensitive = true;
            UIManager.ViewMode = ViewMode.PersonalVault;
        }

        private void OnNavPersonalVault()
        {
            if (this.personalConnectionTreeView == null)
            {
                this.personalConnectionTreeView = new NavigationPersonalConnectionTreeView();
                this.navigationStack.AddNamed(this.personalConnectionTreeView, this.personalConnectionTreeView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.personalConnectionTreeView.GetType().ToString(), StackTransitionType.None);
        }

        private void OnNavVault(object sender, EventArgs args)
        {
            var radioButton = sender as RadioButton;
            if (radioButton == null || !radioButton.Active || UIManager.ViewMode == ViewMode.Vault)
                return;

            this.txtSearchEntry.Text = string.Empty;
            this.butSearchMenu.Sensitive = true;
            UIManager.ViewMode = ViewMode.Vault;
            // Unlike the other radio handlers, this one also makes the vault view visible right
            // away.
            this.OnNavVault();
        }

        private void OnNavVault()
        {
            if (this.connectionTreeView == null)
            {
                this.connectionTreeView = new NavigationConnectionTreeView();
                this.navigationStack.AddNamed(this.connectionTreeView, this.connectionTreeView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.connectionTreeView.GetType().ToString(), StackTransitionType.None);
        }

        /// <summary>
        /// Stop then Start restarts the 500 ms countdown on each edit. Example: edits at 0, 200 and
        /// 400 ms lead to a single ApplyFilter at about 900 ms. With the enter-only option set,
        /// only OnSearchEnter applies the filter.
        /// </summary>
        private void OnSearchChanged(object sender, EventArgs args)
        {
            var entry = sender as SearchEntry;
            if (entry == null)
                return;

            this.Filter = entry.Text;

            if (!OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption)
            {
                this.searchTimer.Stop();
                this.searchTimer.Start();
            }
        }

        private void RefreshActionButtons()
        {
            // The control states are computed once and shared by all action buttons.
            var states = new ConnectionControlStates(this.TreeSource);
            this.actionButtons.ForEach(button => { button.SetControlState(this.TreeSource, states); });
        }

        /// <summary>
        /// A null value only refreshes the list. Otherwise connections are reloaded, and
        /// AutoRefresh is turned off during the refresh and then set to the given value;
        /// RefreshOtherViews passes true.
        /// </summary>
        private void RefreshOpenedConnectionView(bool? autoRefresh)
        {
            if (!autoRefresh.HasValue)
            {
                this.openedSessionsView.RefreshOpenedSessions();
            }
            else
            {
                ConnectionManager.RefreshConnections();
                this.openedSessionsView.AutoRefresh = false;
                this.openedSessionsView.RefreshOpenedSessions();
                this.openedSessionsView.AutoRefresh = autoRefresh.Value;
            }
        }

        /// <summary>
        /// Brings the matching radio button and navigation view in line with ViewMode, reloads that
        /// view's data and applies the filter again. If this makes a navigation handler run, its
        /// ViewMode check makes it return early. Exceptions are written to the console, and
        /// SetControlStates runs in finally whatever the outcome.
        /// </summary>
        private void RefreshViewBase(bool checkOnline)
        {
            try
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.Vault:
                        this.butNavVault.Active = true;
                        this.OnNavVault();
                        this.RefreshAllConnectionView(true, checkOnline);
                        break;

                    case ViewMode.PersonalVault:
                        this.butNavMyVault.Active = true;
                        this.OnNavPersonalVault();
                        this.personalConnectionTreeView.LoadPersonalConnections();
                        break;

                    case ViewMode.OpenedSessions:
                        this.butNavOpenedSessions.Active = true;
                        this.OnNavOpenedSessions();
                        this.openedSessionsView.RefreshOpenedSessions();
                        break;

                    case ViewMode.Favorites:
                        this.OnNavFavoritesConnection();
                        this.navigationFavoritesView.LoadFavoriteConnections();
                        break;
                }

                this.ApplyFilter();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                this.SetControlStates();
            }
        }

        /// <summary>
        /// Runs only when AutoFocusItemOnTabSelect is on. It stops if the current connection is
        /// already focused, if the page has no embedded view, or if the main tree already shows
        /// that connection's ID; otherwise it selects the tab's connection.
        /// </summary>
        private void OnTabChanged(object sender, SwitchPageArgs args)
        {
            if (!OptionManager.Options.AutoFocusItemOnTabSelect)
                return;

            if (EmbeddedViewManager.IsConnectionFocused(this.CurrentConnection))
                return;

            var container = this.tabContainer.CurrentPageWidget as Interfaces.IFormConnectionContainer;
            if (container?.EmbeddedView == null)
                return;

            if (this.connectionTreeView.ConnectionTree.CurrentConnection?.ID == container.EmbeddedView?.Connection?.ID)
                return;

            this.SelectConnection(container.EmbeddedView.Connection, false);
        }

        /// <summary>
        /// The option is saved at once, so the next start uses the new menu visibility.
        /// </summary>
        private void OnToggleTopPane(object sender, EventArgs args)
        {
            OptionManager.Options.ShowTopSectionPane = !OptionManager.Options.ShowTopSectionPane;
            OptionManager.SaveOptions(false);
            this.mainMenu.Visible = !this.mainMenu.Visible;
        }

        private void RestoreLayout()
        {
            if (!OptionManager.Options.ShowSessionSectionPane)
                this.ToggleNavigation();

            if (!OptionManager.Options.ShowTopSectionPane)
            {
                // The handler is detached while Active is set, so this change from code does not
                // flip ShowTopSectionPane and save it again.
                this.butToggleMenu.Toggled -= OnToggleTopPane;
                this.mainMenu.Visible = false;
                this.butToggleMenu.Active = false;
                this.butToggleMenu.Toggled += OnToggleTopPane;
            }

            var layoutInfo = LayoutManager.LoadLayout<LayoutInfo>();
            // With no saved layout, the divider, size, maximize and minimize steps below are all
            // skipped.
            if (layoutInfo == null)
                return;

            this.splitView.Position = layoutInfo.SplitViewDividerX;

            // Maximized ignores the saved size; otherwise the saved size is applied first and the
            // window is then minimized if the startup state asks for it.
            if (OptionManager.Options.StartupFormState == StartupFormState.Maximized)
            {
                this.Maximize();
            }
            else
            {
                this.Window.Resize(layoutInfo.WindowWidth, layoutInfo.WindowHeight);

                if (OptionManager.Options.StartupFormState == StartupFormState.Minimized)
                    this.Iconify();
            }
        }

        private void SearchTimer_Tick(object sender, EventArgs args)
        {
            // Stopping here means a burst of edits gives one ApplyFilter run, not one per
            // interval.
            this.searchTimer.Stop();
            ThreadManager.Invoke(this.ApplyFilter, false, false);
        }

        private void Window_DeleteEvent(object sender, DeleteEventArgs a)
        {
            // Setting RetVal to true stops GTK from closing the window when QuitApplication
            // returns false.
            if (!ActionManager.QuitApplication())
                a.RetVal = true;
        }

        private void Window_StateEvent(object sender, WindowStateEventArgs args)
        {
            // Only the Iconified flag in the new state is checked.
            if (args.Event.NewWindowState.HasFlag(WindowState.Iconified))
                UIManager.MinimizeApplication();
        }

        private void OnSearchMenu(object sender, EventArgs args)
        {
            // A new SearchMenu is built on each click.
            new SearchMenu().Popup();
        }

        private void OnSearchEnter(object sender, EventArgs args)
        {
            // When the enter-only option is off, the search timer applies the filter instead, so
            // Enter does nothing extra.
            if (OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption)
                ThreadManager.Invoke(this.ApplyFilter, false, false);
        }
        #endregion
    }
}
