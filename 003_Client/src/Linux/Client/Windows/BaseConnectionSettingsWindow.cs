/*
 * Builds a modal dialog that edits one connection as a list of pages. Each page is a widget added
 * to a Gtk Stack under a title, and a matching (icon, title) row is added to the tree view's
 * ListStore, so selecting a row shows the stack child with that name. The constructor chooses
 * pages from the connection type, the data source's abilities and its flags, and subclasses supply
 * the general page through GetGeneralSettings. While the window is registered with
 * OptionChangeManager, it passes an option change from one page on to the other pages. Save asks
 * each page to save in turn, and changing the type swaps only the type-specific page.
 */
using System;
using System.Collections.Generic;
using Client.Interfaces;
using Client.Views.Connections;
using Client.Views.Connections.AssetSettings;
using Client.Views.Connections.EventsSettings;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Client.Helpers;

using static Client.SettingsViewFactories;

namespace Client.Windows
{
    public class BaseConnectionSettingsWindow : BaseModalDialog, IOptionChangeDispatcher
    {
        /// <summary>
        /// Index of the title column in the list store. AddPage appends (image, title), so column 0
        /// holds the icon and column 1 holds the name that is also used as the stack child name.
        /// </summary>
        private const int COLUMN_SETTING_CATEGORY_NAME = 1;

        [Builder.Object]
        private readonly Button butChangeType;
        [Builder.Object]
        private readonly Stack settingsStack;
        [Builder.Object]
        private readonly TreeView tvSettings;

        /// <summary>
        /// The page built from the current descriptor. It is kept so that a type change can remove
        /// it from the stack before a replacement is added.
        /// </summary>
        private Widget customizedView;

        /// <summary>
        /// Loads the builder layout and hands it to the private constructor, which adds every page.
        /// </summary>
        protected BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, 
            bool isNew, bool showGeneral = true, bool canChangeType = false) : 
            this(connection, typeDescriptor, isNew, showGeneral, canChangeType, BuilderHelper.CreateBuilder("Windows.BaseConnectionSettingsWindow"))
        {
            // This runs after the private constructor has finished, so the manager is told the
            // dispatcher is ready only once all pages are in the stack.
            OptionChangeManager.SignalDispatcherReady(this);
        }

        /// <summary>
        /// The window handle comes from the builder's "SettingsWindow" object, which is why the
        /// builder is created first and passed through.
        /// </summary>
        private BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor,
            bool isNew, bool showGeneral, bool canChangeType, Builder builder) : base(builder.GetObject("SettingsWindow").Handle)
        {
            Connection = connection;

            // Autoconnect fills butChangeType, settingsStack and tvSettings and hooks up the
            // handlers. Every later step uses these fields, so it has to come first.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Registration lasts until Destroy unregisters the window. DispatchSignal only relays
            // changes while the window is registered.
            OptionChangeManager.RegisterDispatcher(this);
            
            Title = connection.Name;

            Descriptor = typeDescriptor;
            IsNew = isNew;

            butChangeType.Visible = canChangeType;

            // The general page is optional. This base class returns null from GetGeneralSettings,
            // so a page is added only when a subclass overrides it.
            if (showGeneral)
            {
                var generalSettingsView = GetGeneralSettings();

                if (generalSettingsView != null)
                {
                    AddPage(generalSettingsView, UIResources.lblGeneral,
                        ImageResources.GetSvgSmallImage(SvgNames.General).ToPixbuf());
                }
            }

            // The type-specific page comes right after the general page, so when both exist it is
            // the second row.
            AddCustomView();

            // While the type can still be changed, only the general and type-specific pages are
            // shown. Every other page is added only when canChangeType is false.
            if (!canChangeType)
            {
                // Group connections get the root user interface page in place of the description,
                // user interface and custom fields pages.
                if (Connection.ConnectionType != ConnectionType.Group)
                {
                    AddPage(new ConnectionMoreInformationSettingsView(connection), UIResources.gbDescription,
                        ImageResources.GetSvgSmallImage(SvgNames.Description).ToPixbuf());

                    AddPage(new ConnectionUserInterfaceSettingsView(connection), UIResources.gbUserInterface,
                        ImageResources.GetSvgSmallImage(SvgNames.UserInterface).ToPixbuf());

                    AddPage(new ConnectionCustomFieldsSettingsView(connection), UIResources.gbCustomFields,
                        ImageResources.GetSvgSmallImage(SvgNames.CustomField).ToPixbuf());
                }
                else
                {
                    AddPage(new ConnectionRootUserInterfaceSettingsView(connection), UIResources.gbUserInterface,
                        ImageResources.GetSvgSmallImage(SvgNames.UserInterface).ToPixbuf());
                }

                // The permissions page needs all of the following: a data source with security
                // support, a current vault that is not private, a connection that is not a child,
                // and a data source that is not the online vault type.
                if (DataSourceManager.DataSource.IsSecuritySupported && 
                    !PrivateConnectionManager.IsCurrent && 
                    Connection != null && 
                    !Connection.IsChild &&
                    ConnectionManager.DataSource.DataSourceType != DataSourceType.OnlineVaultDataSource)
                {
                    AddPage(new ConnectionPermissionsSettingsView(connection), UIResources.gbPermissions,
                        ImageResources.GetSvgSmallImage(SvgNames.SecurityPermissions).ToPixbuf());
                }

                // Password management covers session, credential, data entry and group types, but
                // never playlist or sync types.
                if ((ConnectionDefinitionManager.IsSessionType(Connection) ||
                     ConnectionDefinitionManager.IsCredentialType(Connection) ||
                     ConnectionDefinitionManager.IsDataEntryType(Connection) ||
                     ConnectionDefinitionManager.IsGroupType(Connection)) &&
                    (!ConnectionDefinitionManager.IsPlaylistType(Connection) &&
                     !ConnectionDefinitionManager.IsSyncType(Connection)))
                {
                    AddPage(new ConnectionPasswordManagementSettingsView(connection), UIResources.gbPasswordManagement,
                        ImageResources.GetSvgSmallImage(SvgNames.PasswordManagement).ToPixbuf());
                }

                // The security page is left out only for a group in a data source without security
                // support.
                if (Connection.ConnectionType != ConnectionType.Group || ConnectionManager.DataSource.IsSecuritySupported)
                {
                    AddPage(new ConnectionSecuritySettingsView(connection), UIResources.gbSecuritySettings,
                        ImageResources.GetSvgSmallImage(SvgNames.SecuritySettings).ToPixbuf());
                }

                // Session recording applies to session types whose type and subtype support
                // recording, and to groups. The page is added only if the data source itself
                // supports recording.
                if ((ConnectionDefinitionManager.IsSessionType(Connection) &&
                    ConnectionTypeManager.SupportSessionRecording(Connection.ConnectionType, Connection.ConnectionSubType)) ||
                    ConnectionDefinitionManager.IsGroupType(Connection) ||
                    Connection.ConnectionType == ConnectionType.Group)
                {
                    if (SessionRecordingManager.IsSupported(DataSourceManager.DataSource))
                    {
                        AddPage(new ConnectionSessionRecordingSettingsView(connection), UIResources.gbSessionRecording,
                            ImageResources
                                .GetSvgSmallImage(SvgNames.SessionRecording).ToPixbuf());
                    }
                }

                // Groups get the root settings page. Any other connection gets the asset page, and
                // also the events page when it is a session or data entry type that is neither
                // playlist nor sync.
                if (Connection.ConnectionType == ConnectionType.Group)
                {
                    AddPage(new ConnectionRootSettingsView(connection), UIResources.gbSettings,
                        ImageResources.GetSvgSmallImage(SvgNames.Options).ToPixbuf());
                }
                else
                {
                    AddPage(new ConnectionAssetSettingsView(connection), UIResources.gbAsset,
                        ImageResources.GetSvgSmallImage(SvgNames.Asset).ToPixbuf());

                    if ((ConnectionDefinitionManager.IsSessionType(Connection) ||
                         ConnectionDefinitionManager.IsDataEntryType(Connection)) &&
                        (!ConnectionDefinitionManager.IsPlaylistType(Connection) &&
                         !ConnectionDefinitionManager.IsSyncType(Connection)))
                    {
                        AddPage(new ConnectionEventsSettingsView(connection), UIResources.gbEvents,
                            ImageResources.GetSvgSmallImage(SvgNames.Events).ToPixbuf());
                    }
                }

                // Sub-connections need the feature to be supported, and the connection must be a
                // session, contact or data entry type that is not a playlist, sync or group.
                if (ConnectionDefinitionManager.IsSessionType(Connection) ||
                    ConnectionDefinitionManager.IsContactType(Connection) ||
                    ConnectionDefinitionManager.IsDataEntryType(Connection))
                {
                    if (SubConnectionManager.IsSupported &&
                        !ConnectionDefinitionManager.IsPlaylistType(Connection) &&
                        !ConnectionDefinitionManager.IsSyncType(Connection) &&
                        Connection.ConnectionType != ConnectionType.Group)
                    {
                        AddPage(new ConnectionSubConnectionsSettingsView(connection), UIResources.gbSubConnections,
                            ImageResources.GetSvgSmallImage(SvgNames.SubConnection).ToPixbuf());
                    }
                }

                // One log view is chosen. A data entry type is checked first and gets the data
                // entry log view. Among session and credential types, VPN connections get the VPN
                // view and the rest get the session view. A private connection gets a log page
                // only if the data source settings include private vault logs.
                if (ConnectionDefinitionManager.IsSessionType(Connection) ||
                    ConnectionDefinitionManager.IsDataEntryType(Connection) ||
                    ConnectionDefinitionManager.IsCredentialType(Connection))
                {
                    if (ConnectionManager.DataSource.Log.IsSupported && Connection != null)
                    {
                        if (!Connection.IsPrivate || DataSourceManager.DataSourceSettings.IncludePrivateVaultLogs)
                        {
                            if (!ConnectionDefinitionManager.IsPlaylistType(Connection) &&
                                !ConnectionDefinitionManager.IsSyncType(Connection) &&
                                Connection.ConnectionType != ConnectionType.Group)
                            {
                                if (ConnectionDefinitionManager.IsDataEntryType(connection))
                                {
                                    AddPage(new ConnectionDataEntryLogSettingsView(connection), UIResources.gbLogs,
                                        ImageResources.GetSvgSmallImage(SvgNames.Log).ToPixbuf());
                                }
                                else if (ConnectionDefinitionManager.IsSessionType(connection) ||
                                         ConnectionDefinitionManager.IsCredentialType(connection))
                                {
                                    if (connection.ConnectionType == ConnectionType.VPN)
                                    {
                                        AddPage(new ConnectionVPNLogSettingsView(connection), UIResources.gbLogs,
                                            ImageResources.GetSvgSmallImage(SvgNames.Log).ToPixbuf());
                                    }
                                    else
                                    {
                                        AddPage(new ConnectionSessionLogSettingsView(connection), UIResources.gbLogs,
                                            ImageResources.GetSvgSmallImage(SvgNames.Log).ToPixbuf());
                                    }
                                }
                            }
                        }
                    }
                }

                // Every connection except a group gets the advanced page.
                if (Connection.ConnectionType != ConnectionType.Group)
                {
                    AddPage(new ConnectionAdvancedSettingsView(connection), UIResources.gbAdvanced,
                        ImageResources.GetSvgSmallImage(SvgNames.Advanced).ToPixbuf());
                }

                // Session types other than playlist, sync or group get both the home page and the
                // Wake-on-LAN pages.
                if (ConnectionDefinitionManager.IsSessionType(Connection) &&
                    (!ConnectionDefinitionManager.IsPlaylistType(Connection) &&
                     !ConnectionDefinitionManager.IsSyncType(Connection) &&
                     Connection.ConnectionType != ConnectionType.Group))
                {
                    AddPage(new ConnectionHomePageSettingsView(connection), UIResources.gbHomePage,
                        ImageResources.GetSvgSmallImage(SvgNames.Home).ToPixbuf());
                    
                    AddPage(new ConnectionWakeOnLanSettingsView(connection), UIResources.gbWakeOnLAN,
                        ImageResources.GetSvgSmallImage(SvgNames.WakeOnLan).ToPixbuf());
                }
            }
            
            // Selects the first row so the first added page is shown when the window opens.
            // Nothing is selected if no page was added.
            SelectFirstPage();
        }

        public bool IsReady { get; set; }

        protected Connection Connection { get; }

        protected IConnectionTypeDescriptor Descriptor { get; set; }

        protected bool IsNew { get; }

        /// <summary>
        /// Unregisters after the base destroy, so the manager drops this window as a dispatcher.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            OptionChangeManager.UnregisterDispatcher(this);
        }
        
        /// <summary>
        /// Relays an option change to every stack child that implements IOptionChangeAware. A
        /// sender that is not a widget inside this window's stack is ignored.
        /// </summary>
        public void DispatchSignal(object sender, string optionName, object option)
        {
            if (!(sender is Widget page) || !page.IsAncestor(settingsStack))
            {
                return;
            }

            foreach (var child in settingsStack.Children)
            {
                // Only a sender that is a direct child of the stack is skipped. A sender nested
                // deeper in a page passes the ancestor check above, so its own page is notified as
                // well.
                if (child == sender)
                {
                    continue;
                }

                var tmp = child as IOptionChangeAware;
                tmp?.OptionChanged(optionName, option);
            }
        }

        /// <summary>
        /// Subclasses override this to supply the general page. A null result means no general page
        /// is added.
        /// </summary>
        protected virtual Widget GetGeneralSettings()
        {
            return null;
        }

        /// <summary>
        /// Pages are saved in stack order, and pages that do not implement ISettingPage are
        /// skipped. For example, with pages general, custom and description, if the custom page's
        /// Save returns false, the general page has already saved, description is not saved, and
        /// the dialog stays open without responding. Only a full pass responds Accept and hides the
        /// dialog.
        /// </summary>
        protected virtual void Save()
        {
            var error = false;

            foreach (var child in settingsStack.Children)
            {
                if (child is ISettingPage settingView)
                {
                    if (!settingView.Save())
                    {
                        error = true;
                        break;
                    }
                }
            }

            if (!error)
            {
                Respond(ResponseType.Accept);
                Hide();
            }
        }

        /// <summary>
        /// Only the stack child is removed here, not its list row; OnChangeType clears the rows
        /// before calling this again. A null result from SettingsView.Create means the descriptor
        /// has no page of its own.
        /// </summary>
        private void AddCustomView()
        {
            if (customizedView != null)
            {
                settingsStack.Remove(customizedView);
            }
          
            customizedView = SettingsView.Create(Descriptor, Connection);

            if (customizedView != null)
            {
                AddPage(customizedView, Descriptor.Name,
                    ImageResources.GetSvgSmallImage(Descriptor.SvgName).ToPixbuf());
            }
        }

        /// <summary>
        /// The same title string is used as the stack child name and the list row text, which is
        /// how GetSettingPage and OnSelectionChanged match a row to its page. If the tree model is
        /// not a ListStore, the page is added to neither.
        /// </summary>
        private void AddPage(Widget view, string title, Gdk.Pixbuf image)
        {
            if (!(tvSettings.Model is ListStore store))
                return;

            settingsStack.AddNamed(view, title);

            store.AppendValues(image, title);
        }

        /// <summary>
        /// Clears only the list rows. Stack children, including the general page, stay in place.
        /// </summary>
        private void ClearStore()
        {
            (tvSettings.Model as ListStore)?.Clear();
        }

        /// <summary>
        /// Returns the title of the selected row, or an empty string when no row is selected.
        /// </summary>
        private string GetSettingPage()
        {
            if (tvSettings.Selection.GetSelected(out var model, out var iter))
            {
                return (string)model.GetValue(iter, COLUMN_SETTING_CATEGORY_NAME);
            }

            return string.Empty;
        }

        private void SelectFirstPage()
        {
            if (tvSettings.Model.GetIterFirst(out var iter))
            {
                tvSettings.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// Opens the type picker. On Ok it replaces Descriptor, clears every row, restores the
        /// general row if there is a general page, and swaps in the new custom page. Rows for other
        /// pages are not added back; when the change button is shown, the constructor has added
        /// only the general and custom pages.
        /// </summary>
        private void OnChangeType(object sender, EventArgs args)
        {
            var window = new TypeDescriptorSelectionWindow(Connection.ConnectionType, Descriptor);

            try
            {
                if (window.Run() == (int)ResponseType.Ok)
                {
                    Descriptor = window.SelectedDescriptor;

                    ClearStore();

                    // The general stack child was never removed, so only its row needs restoring,
                    // with the same icon and title the constructor used.
                    if (settingsStack.GetChildByName(UIResources.lblGeneral) != null)
                    {
                        (tvSettings.Model as ListStore)?.AppendValues(
                            ImageResources.GetSvgSmallImage(SvgNames.General).ToPixbuf(), UIResources.lblGeneral);
                    }

                    AddCustomView();
                }
            }
            finally
            {
                // These run on cancel and on errors as well, so the picker is always destroyed and
                // a row is selected again after the list was cleared.
                window.Destroy();
                SelectFirstPage();
            }
        }

        /// <summary>
        /// Shows the stack child named after the selected row, with no animation. With nothing
        /// selected, the empty name is passed to the stack.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs args)
        {
            settingsStack.SetVisibleChildFull(GetSettingPage(), StackTransitionType.None);
        }

        private void OnSave(object sender, EventArgs args)
        {
            Save();
        }

        /// <summary>
        /// Hides the window without calling Respond, unlike a successful Save, which responds
        /// Accept first.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            Hide();
        }
    }
}
