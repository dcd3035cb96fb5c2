/*
 * Builds the application's Gtk menus, in two styles. Most items are bound to action states:
 * ActionMenuBuilder wraps each one in an ActionButton and keeps it in a list, and SetControlStates
 * later computes one ConnectionControlStates from a connection source and hands it to every
 * recorded button. MainMenu keeps its builder for its whole lifetime and refreshes it from the
 * main window's tree on request, while SessionMenu builds new items each time and applies states
 * once, after ShowAll. The other menus wire fixed commands directly: SearchMenu binds check items
 * to option getters and setters, and saves and re-filters on each toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Action = System.Action;

namespace Client.Menus
{
    // Builds menus whose items follow action states: each item is enabled and shown as its state says for the
    // current selection, and runs the state's command.
    public abstract class ActionMenuBuilder
    {
        /// <summary>
        /// Holds only the items added through the state-bound AddItem overload. Items from the
        /// command-based overload, submenu headers and separators are never recorded, so
        /// SetControlStates leaves them as they were created.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();

        /// <summary>
        /// Exposes the same list that AddItem fills, not a copy, so derived builders see items
        /// added after they read it.
        /// </summary>
        protected IEnumerable<ActionButton> ActionButtons => this.actionButtons;

        /// <summary>
        /// Appends a labelled item to the shell and binds it to an action state by wrapping it in
        /// an ActionButton. No Activated handler is attached here, so the item's behaviour and its
        /// enabled and visible state come through the ActionButton. Until the first
        /// SetControlStates call, the item keeps Gtk's defaults.
        /// </summary>
        protected MenuItem AddItem(MenuShell shell, string name, string label, ActionState state)
        {
            var item = new MenuItem(label) { Name = name };
            shell.Append(item);
            this.actionButtons.Add(new ActionButton(item) { ActionState = state });
            return item;
        }

        /// <summary>
        /// Overload for items with a fixed command. The delegate is invoked on every Activated
        /// event, and because the item is not recorded, refreshing the states never changes it.
        /// </summary>
        protected static MenuItem AddItem(MenuShell shell, string name, string label, Action command)
        {
            var item = new MenuItem(label) { Name = name };
            item.Activated += (sender, args) => command();
            shell.Append(item);
            return item;
        }

        /// <summary>
        /// Creates an empty Menu and attaches it as the Submenu of a new labelled item on the
        /// shell. It returns the inner menu so that callers append children there. State-bound
        /// children added to it are still recorded in this builder's single list, because the list
        /// is per builder, not per shell.
        /// </summary>
        protected static Menu AddSubMenu(MenuShell shell, string name, string label)
        {
            var submenu = new Menu();
            shell.Append(new MenuItem(label) { Name = name, Submenu = submenu });
            return submenu;
        }

        protected static void AddSeparator(MenuShell shell)
        {
            shell.Append(new SeparatorMenuItem());
        }

        // Applies the states to the items for the selection of the source.
        protected void SetControlStates(IConnectionSource source)
        {
            // Builds one ConnectionControlStates per refresh from the source and passes it to
            // every button in the loop, so all items are judged against the same computed states.
            var states = new ConnectionControlStates(source);
            foreach (ActionButton button in this.actionButtons)
                button.SetControlState(source, states);
        }
    }

    // The main window's menu bar: file, edit, view, clipboard, tools, administration, help.
    public class MainMenu : MenuBar
    {
        /// <summary>
        /// The builder has to live as long as the bar, because it keeps the ActionButtons that
        /// later SetControlStates calls refresh.
        /// </summary>
        private readonly Items items = new Items();

        public MainMenu()
        {
            // Fills the bar before ShowAll so that every item and submenu created here is made
            // visible. States are not applied yet; they wait for the first SetControlStates call,
            // and that call's changes are not undone by this ShowAll.
            this.items.Fill(this);
            this.ShowAll();
        }

        public void SetControlStates()
        {
            // When there is no main window, the null-conditional passes null as the source instead
            // of throwing here.
            this.items.Refresh(UIManager.FrmMain?.TreeSource);
        }

        /// <summary>
        /// Nested builder class. The menu bar already derives from MenuBar, and C# allows only one
        /// base class, so the protected builder helpers are reached through this class's Fill and
        /// Refresh.
        /// </summary>
        private sealed class Items : ActionMenuBuilder
        {
            /// <summary>
            /// The order of the Append calls is the order shown on screen. Every leaf item here
            /// uses the state-bound overload, so all of them are refreshed by Refresh. Separators
            /// and submenu headers are not refreshed.
            /// </summary>
            public void Fill(MenuBar bar)
            {
                Menu file = AddSubMenu(bar, "mnuFile", "File");
                AddItem(file, "mnuDataSources", "Data sources", ActionStateManager.DataSourcesState);
                AddItem(file, "mnuRefresh", "Refresh", ActionStateManager.RefreshState);
                AddSeparator(file);
                Menu import = AddSubMenu(file, "mnuImport", "Import");
                AddItem(import, "mnuImportConnections", "Import entries", ActionStateManager.ImportConnectionState);
                Menu export = AddSubMenu(file, "mnuExport", "Export");
                AddItem(export, "mnuExportSelection", "Export selection", ActionStateManager.ExportSelectionState);
                AddItem(export, "mnuExportSelectionXml", "Export selection (XML)", ActionStateManager.ExportSelectionXmlState);
                AddItem(export, "mnuExportAll", "Export all entries", ActionStateManager.ExportAllConnectionsState);
                AddItem(export, "mnuExportAllXml", "Export all entries (XML)", ActionStateManager.ExportAllConnectionsXmlState);
                AddSeparator(file);
                AddItem(file, "mnuOptions", "Preferences", ActionStateManager.OptionsState);
                AddItem(file, "mnuLockApplication", "Lock application", ActionStateManager.LockApplicationState);
                AddItem(file, "mnuExit", "Exit", ActionStateManager.ExitState);

                Menu edit = AddSubMenu(bar, "mnuEdit", "Edit");
                AddItem(edit, "mnuAddEntry", "Add entry", ActionStateManager.AddEntryState);
                AddItem(edit, "mnuAddConnection", "Add session", ActionStateManager.AddConnectionState);
                AddItem(edit, "mnuAddGroup", "Add folder", ActionStateManager.AddGroupState);
                AddItem(edit, "mnuAddCredential", "Add credential", ActionStateManager.AddCredentialState);
                AddItem(edit, "mnuAddDataEntry", "Add data entry", ActionStateManager.AddDataEntryState);
                AddItem(edit, "mnuAddDocument", "Add document", ActionStateManager.AddDocumentEntryState);
                AddSeparator(edit);
                AddItem(edit, "mnuEditConnection", "Edit entry", ActionStateManager.EditConnectionState);
                AddItem(edit, "mnuRename", "Rename", ActionStateManager.RenameConnectionState);
                AddItem(edit, "mnuClone", "Duplicate", ActionStateManager.CloneConnectionState);
                AddItem(edit, "mnuDelete", "Delete", ActionStateManager.DeleteConnectionState);
                AddItem(edit, "mnuProperties", "Properties", ActionStateManager.PropertiesState);
                AddItem(edit, "mnuRootSettings", "Vault settings", ActionStateManager.EditRootState);

                Menu view = AddSubMenu(bar, "mnuView", "View");
                AddItem(view, "mnuAllConnections", "Vault", ActionStateManager.AllConnectionState);
                AddItem(view, "mnuPrivateVault", "My vault", ActionStateManager.PersonalConnectionState);
                AddItem(view, "mnuOpenedConnections", "Opened sessions", ActionStateManager.OpenedConnectionState);
                AddSeparator(view);
                AddItem(view, "mnuExpandAll", "Expand all", ActionStateManager.ExpandAllState);
                AddItem(view, "mnuCollapseAll", "Collapse all", ActionStateManager.CollapseAllState);
                AddItem(view, "mnuResetLayout", "Reset layout", ActionStateManager.ResetLayoutState);

                Menu clipboard = AddSubMenu(bar, "mnuClipboard", "Clipboard");
                AddItem(clipboard, "mnuClipboardUserName", "Copy user name", ActionStateManager.ClipboardUserNameState);
                AddItem(clipboard, "mnuClipboardPassword", "Copy password", ActionStateManager.ClipboardPasswordState);
                AddItem(clipboard, "mnuClipboardUserNameAndPassword", "Copy user name and password", ActionStateManager.ClipboardUserNameAndPasswordState);
                AddItem(clipboard, "mnuClipboardDomain", "Copy domain", ActionStateManager.ClipboardDomainState);
                AddItem(clipboard, "mnuClipboardHost", "Copy host", ActionStateManager.ClipboardHostState);
                AddItem(clipboard, "mnuClipboardUrl", "Copy URL", ActionStateManager.ClipboardUrlState);
                AddSeparator(clipboard);
                AddItem(clipboard, "mnuDataEntryPasswordView", "View password", ActionStateManager.ViewPasswordState);

                Menu tools = AddSubMenu(bar, "mnuTools", "Tools");
                AddItem(tools, "mnuQuickConnect", "Quick connect", ActionStateManager.ShowQuickConnectState);
                AddItem(tools, "mnuPasswordGenerator", "Password generator", ActionStateManager.PasswordGeneratorState);
                AddItem(tools, "mnuReports", "Reports", ActionStateManager.ReportsState);
                AddItem(tools, "mnuViewLog", "Application logs", ActionStateManager.ViewLogState);
                AddSeparator(tools);
                AddItem(tools, "mnuDashlaneSettings", "Dashlane settings", ActionStateManager.DashlaneMyAccountSettingsState);
                AddItem(tools, "mnuPleasantSettings", "Pleasant Password Server settings", ActionStateManager.PleasantPasswordMyAccountSettingsState);
                AddItem(tools, "mnuPMProSettings", "Password Manager Pro settings", ActionStateManager.PMProUserSettingsManagerState);

                Menu administration = AddSubMenu(bar, "mnuAdministration", "Administration");
                AddItem(administration, "mnuDatabaseSettings", "Data source settings", ActionStateManager.DatabaseSettingsState);
                AddItem(administration, "mnuDatabasePermissions", "Data source permissions", ActionStateManager.DatabasePermissionsState);
                AddItem(administration, "mnuSecurityGroups", "Users and security groups", ActionStateManager.SecurityGroupsState);

                Menu help = AddSubMenu(bar, "mnuHelp", "Help");
                AddItem(help, "mnuHelpOnline", "Online help", ActionStateManager.HelpOnlineState);
                AddItem(help, "mnuForum", "Forum", ActionStateManager.ForumState);
                AddItem(help, "mnuHomePage", "Home page", ActionStateManager.HomePageState);
                AddSeparator(help);
                AddItem(help, "mnuCheckVersion", "Check for updates", ActionStateManager.CheckVersionState);
                AddItem(help, "mnuRegister", "Register", ActionStateManager.RegisterVersionState);
                AddItem(help, "mnuAbout", "About", ActionStateManager.AboutState);
            }

            /// <summary>
            /// Forwards to the protected SetControlStates so that the enclosing menu bar can
            /// trigger a refresh.
            /// </summary>
            public void Refresh(IConnectionSource source) => this.SetControlStates(source);
        }
    }

    // The context menu of the entries of a tree: open, add, edit, clipboard, favorites.
    public class SessionMenu : Menu
    {
        /// <summary>
        /// Each opening builds a new builder and new items, and states are applied once, from this
        /// source. The builder is not kept, so an open menu does not follow later selection
        /// changes.
        /// </summary>
        public SessionMenu(IConnectionSource source)
        {
            var items = new Items();
            items.Fill(this);
            // ShowAll must come before Refresh. ShowAll makes every child visible again, so if the
            // order were reversed it would re-show items that a state had just hidden.
            this.ShowAll();
            items.Refresh(source);
        }

        private sealed class Items : ActionMenuBuilder
        {
            public void Fill(Menu menu)
            {
                AddItem(menu, "mnuOpenConnection", "Open", ActionStateManager.OpenSessionState);
                AddItem(menu, "mnuOpenEmbedded", "Open (embedded)", ActionStateManager.OpenEmbeddedState);
                AddItem(menu, "mnuOpenExternal", "Open (external)", ActionStateManager.OpenExternalState);
                AddItem(menu, "mnuOpenFullScreen", "Open in full screen", ActionStateManager.OpenFullscreenState);
                AddItem(menu, "mnuOpenWithCredentials", "Open with credentials", ActionStateManager.OpenFromCredentialEntry);
                AddItem(menu, "mnuClose", "Close", ActionStateManager.CloseSessionState);
                AddSeparator(menu);

                // This Add submenu repeats the add items of the main menu's Edit menu. Each one is
                // a separate widget with its own ActionButton, sharing only the action state.
                Menu add = AddSubMenu(menu, "mnuAdd", "Add");
                AddItem(add, "mnuAddEntry", "Add entry", ActionStateManager.AddEntryState);
                AddItem(add, "mnuAddConnection", "Add session", ActionStateManager.AddConnectionState);
                AddItem(add, "mnuAddGroup", "Add folder", ActionStateManager.AddGroupState);
                AddItem(add, "mnuAddCredential", "Add credential", ActionStateManager.AddCredentialState);
                AddItem(add, "mnuAddDataEntry", "Add data entry", ActionStateManager.AddDataEntryState);
                AddItem(add, "mnuAddDocument", "Add document", ActionStateManager.AddDocumentEntryState);

                AddItem(menu, "mnuEditConnection", "Edit entry", ActionStateManager.EditConnectionState);
                AddItem(menu, "mnuRename", "Rename", ActionStateManager.RenameConnectionState);
                AddItem(menu, "mnuClone", "Duplicate", ActionStateManager.CloneConnectionState);
                AddItem(menu, "mnuDelete", "Delete", ActionStateManager.DeleteConnectionState);
                AddSeparator(menu);

                Menu clipboard = AddSubMenu(menu, "mnuClipboard", "Clipboard");
                AddItem(clipboard, "mnuClipboardUserName", "Copy user name", ActionStateManager.ClipboardUserNameState);
                AddItem(clipboard, "mnuClipboardPassword", "Copy password", ActionStateManager.ClipboardPasswordState);
                AddItem(clipboard, "mnuClipboardUserNameAndPassword", "Copy user name and password", ActionStateManager.ClipboardUserNameAndPasswordState);
                AddItem(clipboard, "mnuClipboardDomain", "Copy domain", ActionStateManager.ClipboardDomainState);
                AddItem(clipboard, "mnuClipboardHost", "Copy host", ActionStateManager.ClipboardHostState);
                AddItem(clipboard, "mnuClipboardUrl", "Copy URL", ActionStateManager.ClipboardUrlState);
                // Unlike the main menu, View password is appended to this menu itself and not to
                // the Clipboard submenu.
                AddItem(menu, "mnuDataEntryPasswordView", "View password", ActionStateManager.ViewPasswordState);
                AddSeparator(menu);

                AddItem(menu, "mnuUpdateDocument", "Update document", ActionStateManager.UpdateDocumentState);
                AddItem(menu, "mnuExportDocument", "Save document as", ActionStateManager.SaveDocumentAsState);
                AddItem(menu, "mnuAddToFavorites", "Add to favorites", ActionStateManager.AddToLocalFavoritesState);
                AddItem(menu, "mnuRemoveFromFavorites", "Remove from favorites", ActionStateManager.RemoveFromLocalFavoritesState);
                AddSeparator(menu);

                AddItem(menu, "mnuExpandAll", "Expand all", ActionStateManager.ExpandAllState);
                AddItem(menu, "mnuCollapseAll", "Collapse all", ActionStateManager.CollapseAllState);
                AddItem(menu, "mnuExportSelection", "Export selection", ActionStateManager.ExportSelectionState);
                AddItem(menu, "mnuProperties", "Properties", ActionStateManager.PropertiesState);
            }

            public void Refresh(IConnectionSource source) => this.SetControlStates(source);
        }
    }

    // The options of the navigation search: which fields the filter looks in, and when it applies.
    public class SearchMenu : Menu
    {
        /// <summary>
        /// Options are read once, when the menu is built. Each check item's initial Active value
        /// comes from its getter at that moment, so a menu built earlier does not show changes made
        /// elsewhere afterwards.
        /// </summary>
        public SearchMenu()
        {
            var options = OptionManager.Options;
            // Each option is a pair of lambdas over the captured options object: the getter seeds
            // the check state, and the setter writes the toggled value straight back into the same
            // object.
            this.AddOption("mnuSearchOnEnter", "Search only on Enter", () => options.FilterTreeListOnlyOnEnterKeySearchOption, v => options.FilterTreeListOnlyOnEnterKeySearchOption = v);
            this.AddOption("mnuCaseSensitiveFilter", "Case sensitive", () => options.CaseSensitiveFilter, v => options.CaseSensitiveFilter = v);
            this.Append(new SeparatorMenuItem());
            this.AddOption("mnuIncludeHost", "Host", () => options.IncludeHostInFilter, v => options.IncludeHostInFilter = v);
            this.AddOption("mnuIncludeUserName", "User name", () => options.IncludeUserNameInFilter, v => options.IncludeUserNameInFilter = v);
            this.AddOption("mnuIncludeDomain", "Domain", () => options.IncludeDomainInFilter, v => options.IncludeDomainInFilter = v);
            this.AddOption("mnuIncludeUrl", "URL", () => options.IncludeUrlInFilter, v => options.IncludeUrlInFilter = v);
            this.AddOption("mnuIncludeDescription", "Description", () => options.IncludeDescriptionInFilter, v => options.IncludeDescriptionInFilter = v);
            this.AddOption("mnuIncludeKeyword", "Tags", () => options.IncludeKeywordInFilter, v => options.IncludeKeywordInFilter = v);
            this.AddOption("mnuIncludeGroup", "Folder", () => options.IncludeGroupInFilter, v => options.IncludeGroupInFilter = v);
            this.ShowAll();
        }

        private void AddOption(string name, string label, Func<bool> get, Action<bool> set)
        {
            // Active is set in the initializer, before the Toggled handler is attached. The
            // initial value therefore triggers no save and no re-filtering.
            var item = new CheckMenuItem(label) { Name = name, Active = get() };
            // Each toggle stores the new value, persists the options, and reapplies the main
            // window's filter so the tree reflects the change at once. When there is no main
            // window, the value is only saved.
            item.Toggled += (sender, args) =>
            {
                set(item.Active);
                OptionManager.SaveOptions(false);
                UIManager.FrmMain?.ApplyFilter();
            };
            this.Append(item);
        }
    }

    // The context menu of a session tab: its own commands, reconnect, detach, close.
    public class EmbeddedMenu : Menu
    {
        /// <summary>
        /// A null view produces an empty menu: the early return also skips ShowAll.
        /// </summary>
        public EmbeddedMenu(IEmbeddedView view)
        {
            if (view == null)
                return;

            // A null result from GetSpecialCommands counts as no commands. The view's own MenuItem
            // objects are appended as they are, so they become children of this menu.
            MenuItem[] specialCommands = view.GetSpecialCommands() ?? new MenuItem[0];
            foreach (MenuItem item in specialCommands)
                this.Append(item);

            // Adds the separator only when special commands exist, so the menu never starts with
            // one.
            if (specialCommands.Length > 0)
                this.Append(new SeparatorMenuItem());

            // Reconnect is bound as a method group on this view. The lambdas that follow read
            // view.Connection only when clicked, so they act on whatever connection the view holds
            // at that time.
            Add("mnuReconnect", "Reconnect", view.Reconnect);
            Add("mnuDuplicate", "Duplicate", () => EmbeddedViewManager.Duplicate(view.Connection));
            Add("mnuEditConnection", "Edit entry", () => ActionManager.EditConnection(new ConnectionEditorParameters { Connection = view.Connection }));
            Add("mnuClipboardUserName", "Copy user name", () => ActionManager.CopyUserName(view.Connection));
            Add("mnuClipboardPassword", "Copy password", () => ActionManager.CopyPassword(view.Connection));
            // CanLiveDisplay is checked once, at construction. Detach is offered only if it was
            // true then, and the menu is not rebuilt if the value changes later.
            if (view.CanLiveDisplay)
                Add("mnuDetach", "Detach", view.RequestDetach);

            this.Append(new SeparatorMenuItem());
            Add("mnuClose", "Close", () => ActionManager.CloseConnection(view.Connection));
            this.ShowAll();
        }

        /// <summary>
        /// Same pattern as ActionMenuBuilder's command overload, but it appends to this menu and
        /// has no state tracking.
        /// </summary>
        private void Add(string name, string label, Action command)
        {
            var item = new MenuItem(label) { Name = name };
            item.Activated += (sender, args) => command();
            this.Append(item);
        }
    }

    // The context menu of the opened sessions list: focus, close, refresh.
    public class OpenedSessionMenu : Menu
    {
        private readonly OpenedConnection openedConnection;

        public OpenedSessionMenu(OpenedConnection openedConnection)
        {
            this.openedConnection = openedConnection;
            // Resolves the connection once: it looks up the opened session by ConnectionID and
            // takes the connection from its result. The value is null when openedConnection is
            // null or the lookup finds nothing. Every handler below captures this resolved value.
            Connection connection = openedConnection == null ? null : OpenedConnectionManager.Find(openedConnection.ConnectionID)?.ConnectionResult.Connection;

            // Show is enabled only when a connection was resolved and the connection manager
            // reports that it can be focused. Its handler is attached either way, but Gtk does not
            // activate an insensitive item.
            var focus = new MenuItem("Show") { Name = "mnuFocus", Sensitive = connection != null && ConnectionManager.CanFocusConnection(connection) };
            focus.Activated += (sender, args) => ConnectionManager.FocusConnection(connection);
            this.Append(focus);

            // Close is sensitive whenever a connection was resolved, with no further check.
            var close = new MenuItem("Close") { Name = "mnuClose", Sensitive = connection != null };
            // After closing, the list's Refresh callback redraws the sessions. If the owner never
            // set Refresh, the null-conditional skips that step.
            close.Activated += (sender, args) =>
            {
                ActionManager.CloseConnection(connection);
                this.Refresh?.Invoke();
            };
            this.Append(close);

            this.Append(new SeparatorMenuItem());
            var refresh = new MenuItem("Refresh") { Name = "mnuRefresh" };
            // Refresh only invokes the owner's callback, so this item does nothing unless the
            // owner has set Refresh.
            refresh.Activated += (sender, args) => this.Refresh?.Invoke();
            this.Append(refresh);
            this.ShowAll();
        }

        // What the list does to show the sessions again.
        public Action Refresh { get; set; }
    }
}

namespace Client.Menus
{
    // The menu of a Wayk Now tab: the stand-in view has no session, so only closing it.
    public class WaykEmbeddedMenu : Gtk.Menu
    {
        /// <summary>
        /// The Close handler captures the view passed in here and hands it to
        /// EmbeddedViewManager.Close when clicked.
        /// </summary>
        public WaykEmbeddedMenu(Client.Views.Embedded.EmbeddedWaykView view)
        {
            var close = new Gtk.MenuItem("Close") { Name = "mnuClose" };
            close.Activated += (sender, args) => Daldevel.RemoteDesktopManager.Managers.EmbeddedViewManager.Close(view);
            this.Append(close);
            this.ShowAll();
        }
    }
}
