/*
 * Defines every menu and toolbar command for the connection tree as a lazily built ActionState,
 * with up to three delegates each: Visible and Enabled, which take the connection source and a
 * ConnectionControlStates snapshot, and Command, which takes the source. Each public property
 * builds its instance on first read, stores it in a private static field and returns that same
 * instance afterwards. The gating rules are combined from a few private helpers at the end:
 * registration and data-source readiness, an active subscription, the repository lock, check-out
 * state, offline mode and the kind of source. Commands hold little logic of their own. They hand
 * the work to ActionManager, UIManager, the other managers, or modal windows that they run and
 * then destroy.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Client.Views.Controls;
using System.Threading.Tasks;
using Client.Windows;
using Client.Forms;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;
using Client.ViewServices;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Windows.PMPro;
using Client.Windows.Login;
using Daldevel.RemoteDesktopManager.Kernel;
using DataSourceService = Daldevel.RemoteDesktopManager.Kernel.DataSourceService;
using PrivateConnectionService = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService;
using RegistrationService = Daldevel.RemoteDesktopManager.Kernel.RegistrationService;
using Client.Process;
using System.Windows.Forms;
using Client.Windows.UnifiedLogin;
using Daldevel.RemoteDesktopManager.Native;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.UI;
using Daldevel.Utils;
using System.Linq;
using Client.Common;
using Daldevel.RemoteDesktopManager.AddOns;
using Gtk;
using LockService = Daldevel.RemoteDesktopManager.Kernel.LockService;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class ActionStateManager
	{
        /// <summary>
        /// Backing field for the lazy property below. It stays null until the property is first
        /// read, and every later read returns the object stored here. The same field-plus-property
        /// pattern repeats for each action in this class.
        /// </summary>
        private static ActionState aboutState;
        /// <summary>
        /// The ?? with an assignment builds the ActionState only when the field is still null.
        /// Later reads therefore share the same delegates instead of allocating new ones.
        /// </summary>
        public static ActionState AboutState => aboutState ?? (aboutState = new ActionState
        {
            Command = (source) =>
            {
                UIManager.ShowAbout();
            }
        });

        private static ActionState addConnectionState;
        /// <summary>
        /// Enabled needs registration plus a ready or offline data source, an active subscription,
        /// an unlocked repository, add rights, and the private vault credential policy. Unlike the
        /// entry, data and document variants it does not check
        /// OfflineManager.IsOnlineOrWritableOffline.
        /// </summary>
        public static ActionState AddConnectionState => addConnectionState ?? (addConnectionState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
            Command = (source) =>
            {
                // Every add action calls the same ActionManager.AddEntry. Only the
                // AddConnectionType value changes, and it picks what kind of item gets created.
                ActionManager.AddEntry(source, AddConnectionType.Connection);
            }
        });

        private static ActionState addEntryState;
        /// <summary>
        /// This uses the same gate as adding a connection, plus
        /// OfflineManager.IsOnlineOrWritableOffline, so generic entries can be added only when the
        /// offline copy can be written or the app is online.
        /// </summary>
        public static ActionState AddEntryState => addEntryState ?? (addEntryState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
            Command = (source) =>
            {
                ActionManager.AddEntry(source, AddConnectionType.Entry);
            }
        });

        private static ActionState addGroupState;
        /// <summary>
        /// Groups skip the private vault credential policy check. They are refused when
        /// states.IsChildSelected is true.
        /// </summary>
        public static ActionState AddGroupState => addGroupState ?? (addGroupState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked && states.CanAdd && !states.IsChildSelected,
            Command = (source) =>
            {
                ActionManager.AddEntry(source, AddConnectionType.Group);
            }
        });

        private static ActionState checkVersionState;
        public static ActionState CheckVersionState => checkVersionState ?? (checkVersionState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.CheckForUpdate(false);
            }
        });

        private static ActionState addCredentialState;
        /// <summary>
        /// Adding credentials needs writable or online mode, like other entries. It does not
        /// consult IsAllowedByPrivateVaultCredentialPolicy.
        /// </summary>
        public static ActionState AddCredentialState => addCredentialState ?? (addCredentialState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd,
            Command = (source) =>
            {
                ActionManager.AddEntry(source, AddConnectionType.Credential);
            }
        });

        private static ActionState addDataEntryState;
        /// <summary>
        /// The gate is identical to AddEntryState, term for term.
        /// </summary>
        public static ActionState AddDataEntryState => addDataEntryState ?? (addDataEntryState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
            Command = (source) =>
            {
                ActionManager.AddEntry(source, AddConnectionType.Data);
            }
        });

        private static ActionState addDocumentEntryState;
        /// <summary>
        /// The gate is identical to AddEntryState and AddDataEntryState.
        /// </summary>
        public static ActionState AddDocumentEntryState => addDocumentEntryState ?? (addDocumentEntryState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && states.CanAdd && states.IsAllowedByPrivateVaultCredentialPolicy,
            Command = (source) =>
            {
                ActionManager.AddEntry(source, AddConnectionType.Document);
            }
        });

        private static ActionState allConnectionState;
        public static ActionState AllConnectionState => allConnectionState ?? (allConnectionState = new ActionState
        {
            Command = (source) =>
            {
                // The command only switches the main view mode. It needs no selection, so it has
                // no Enabled or Visible rule.
                UIManager.ViewMode = ViewMode.AllEntries;
            }
        });

        private static ActionState clipboardDomainState;
        public static ActionState ClipboardDomainState => clipboardDomainState ?? (clipboardDomainState = new ActionState
        {
            Visible = (source, states) =>
            {
                // The flag is true only when the current connection exists and its
                // CredentialConnectionID equals this fixed ID. The null test comes first so that a
                // missing connection gives false instead of throwing. The same test appears in the
                // other copy and view actions.
                var IsVaultEntry = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                // Visibility needs a connection or group that is not a contact or a session script
                // tool. It also needs check-out permission, ActionManager.CanCopyDomain plus the
                // state's CanCopyDomain, readiness, an active subscription and an unlocked
                // repository. Entries matching the fixed credential ID above are hidden. Enabled
                // depends only on the current connection being supported.
                return states.ConnectionWithGroup != null && !states.IsContact && !states.IsSessionScriptTools
                    && IsActionAllowedByCheckOut(states)
                    && ActionManager.CanCopyDomain(states.ConnectionWithGroup) && states.CanCopyDomain
                    && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked
                    && !IsVaultEntry;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported,
            Command = (source) =>
            {
                // The copy reads source.CurrentConnection, not the ConnectionWithGroup that the
                // visibility test inspected.
                ActionManager.CopyDomain(source.CurrentConnection);
            }
        });

        private static ActionState clipboardHostState;
        public static ActionState ClipboardHostState => clipboardHostState ?? (clipboardHostState = new ActionState
        {
            Visible = (source, states) =>
            {
                // Order matters in this chain: states.HasConnection is tested before
                // states.Connection.Host is read, so short-circuit evaluation keeps Host from
                // being read without a connection. The item is hidden for data entries, documents,
                // contacts, playlists and root, and whenever the host is empty. Unlike the
                // credential copies, readiness is part of Visible here, so a not-ready app hides
                // the item instead of disabling it.
                return !states.IsDataEntry
                && !states.IsRootSelected
                && !states.IsDocument
                && !states.IsContact
                && !states.IsSessionScriptTools
                && states.HasConnection
                && !string.IsNullOrEmpty(states.Connection.Host)
                && !states.IsPlayList
                && !states.CurrentConnections.IsNullOrEmpty()
                && ActionManager.CanCopyHostName(states.CurrentConnections)
                && IsActionAllowedByCheckOut(states)
                && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported,
            Command = (source) =>
            {
                // Host names are copied for the whole current selection, matching CanCopyHostName,
                // which also received the full array.
                ActionManager.CopyHostName(source.CurrentConnections);
            }
        });

        private static ActionState clipboardPasswordState;
        public static ActionState ClipboardPasswordState => clipboardPasswordState ?? (clipboardPasswordState = new ActionState
        {
            Visible = (source, states) =>
            {
                // Same fixed-ID test as the domain copy. A match hides the password copy.
                var IsVaultEntry = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                // Shown unless the credential copy option is User.
                // ClipboardUserNameAndPasswordState instead hides on Separate, so each option mode
                // decides whether the single or the combined copy appears. Readiness is checked in
                // Enabled, so when the app is not ready the item stays visible but greyed out.
                return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.User
                && states.ConnectionWithGroup != null && !states.IsSessionScriptTools
                && states.IsSingle && !states.IsGroupSelected && !states.IsContact && !states.IsDocument
                && !states.IsPlayList
                && IsActionAllowedByCheckOut(states)
                && states.CanCopyPassword
                && !IsVaultEntry;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = (source) =>
            {
                // The connection may be null. The ?. on the next test then gives a null credential
                // type, which is not equal to the vault type, so the else branch runs.
                var data = source.CurrentConnection;

                // Only this one credential resolver type is copied on a thread-pool task. Every
                // other type copies synchronously on the calling thread.
                if (data?.Credentials.CredentialType == CredentialResolverConnectionType.PasswordmanagerDashlaneVault)
                {
                    // The command returns before the copy finishes. Any exception from the
                    // background copy goes only to the debug log and is never shown to the user.
                    Task.Run(() =>
                    {
                        try
                        {
                            ActionManager.CopyPassword(data);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogDebug(e);
                        }
                    });
                }
                else
                {
                    // On this synchronous path, exceptions from CopyPassword propagate to whoever
                    // invoked the command.
                    ActionManager.CopyPassword(data);
                }
            }
        });

        private static ActionState clipboardUrlState;
        public static ActionState ClipboardUrlState => clipboardUrlState ?? (clipboardUrlState = new ActionState
        {
            Visible = (source, states) =>
            {
                // States.HasConnection is tested before states.Connection.WebBrowserUrl is read. A
                // URL counts as copyable when the state reports CanOpenUrl or the connection has a
                // non-empty web browser URL, and check-out must also allow it.
                return states.IsSingle && ActionManager.CanCopyUrl(states.SingleConnection) && states.HasConnection && ((states.CanOpenUrl || !string.IsNullOrEmpty(states.Connection.WebBrowserUrl))) && IsActionAllowedByCheckOut(states);
            },
            Enabled = (source, states) => states.CurrentConnectionSupported,
            Command = (source) =>
            {
                ActionManager.CopyUrl(source.CurrentConnection);
            }
        });

        private static ActionState clipboardUserNameState;
        public static ActionState ClipboardUserNameState => clipboardUserNameState ?? (clipboardUserNameState = new ActionState
        {
            Visible = (source, states) =>
            {
                // Same fixed-ID test as for the password copy. A match hides the user name copy.
                var IsVaultEntry = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.User &&
                    states.ConnectionWithGroup != null && !states.IsSessionScriptTools &&
                    states.IsSingle && !states.IsGroupSelected && !states.IsContact && !states.IsDocument &&
                    !states.IsPlayList
                    && IsActionAllowedByCheckOut(states)
                    && states.CanCopyUserName
                    && !IsVaultEntry;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = (source) =>
            {
                // This follows the same flow as the password copy. A null connection falls to the
                // synchronous branch, and the vault credential type copies on a background task
                // with exceptions logged at debug level.
                var data = source.CurrentConnection;

                if (data?.Credentials.CredentialType == CredentialResolverConnectionType.PasswordmanagerDashlaneVault)
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            ActionManager.CopyUserName(data);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogDebug(e);
                        }
                    });
                }
                else
                {
                    ActionManager.CopyUserName(data);
                }
            }
        });

        private static ActionState clipboardUserNameAndPasswordState;
        public static ActionState ClipboardUserNameAndPasswordState => clipboardUserNameAndPasswordState ?? (clipboardUserNameAndPasswordState = new ActionState
        {
            Visible = (source, states) =>
            {
                // Same fixed-ID test. A match hides the combined copy.
                var IsVaultEntry = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                // Hidden when the copy option is Separate, the opposite mode of the single copies.
                // It requires both CanCopyUserName and CanCopyPassword, so losing either right
                // hides the combined action.
                return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.Separate
                && states.ConnectionWithGroup != null && !states.IsSessionScriptTools
                && states.IsSingle && !states.IsGroupSelected && !states.IsContact && !states.IsDocument
                && !states.IsPlayList
                && IsActionAllowedByCheckOut(states)
                && states.CanCopyUserName && states.CanCopyPassword
                && !IsVaultEntry;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = (source) =>
            {
                // Unlike the single copies, this reads CurrentConnectionWithGroup, which the
                // visibility test also checked through states.ConnectionWithGroup.
                Connection data = source.CurrentConnectionWithGroup;

                if (data?.Credentials.CredentialType == CredentialResolverConnectionType.PasswordmanagerDashlaneVault)
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            ActionManager.CopyUserNameAndPassword(data);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogDebug(e);
                        }
                    });
                }
                else
                {
                    ActionManager.CopyUserNameAndPassword(data);
                }
            }
        });

        private static ActionState cloneConnectionState;
        /// <summary>
        /// Cloning is hidden for root, for selections without a connection or group, without add
        /// rights, with embedded attachment data, with a cross-department group, or when the type
        /// is unavailable. Command is the ActionManager.Clone method group, so Clone receives the
        /// source directly.
        /// </summary>
        public static ActionState CloneConnectionState => cloneConnectionState ?? (cloneConnectionState = new ActionState
        {
            Visible = (source, states) => !states.IsRootSelected && states.ConnectionWithGroup != null && states.CanAdd && !states.HasEmbeddedDataInAttachment && !states.HasCrossDepartmentGroup && states.IsTypeAvailable,
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = ActionManager.Clone
        });

        private static ActionState databaseSettingsState;
        public static ActionState DatabaseSettingsState => databaseSettingsState ?? (databaseSettingsState = new ActionState
        {
            Visible = (source, states) => ConnectionManager.DataSource is { Security: { IsSupported: true } }
                && !OfflineManager.IsOffline
                && DataSourceManager.DataSource is not null
                && DataSourceManager.DataSource.IsDataSourceSettingsSupported 
                && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ManageSettings),
            Enabled = (source, states) => IsReady && LicenseNotExpired,
            Command = (source) =>
            {
                ActionManager.DataSourceSystemSettings();
            }
        });

        private static ActionState databasePermissionsState;
        /// <summary>
        /// The conditions match DatabaseSettingsState, except that the user must be an
        /// administrator rather than hold a role right.
        /// </summary>
        public static ActionState DatabasePermissionsState => databasePermissionsState ?? (databasePermissionsState = new ActionState
        {
            Visible = (source, states) => ConnectionManager.DataSource is { Security: { IsSupported: true } } && !OfflineManager.IsOffline && DataSourceManager.DataSource is not null && DataSourceManager.DataSource.IsDataSourceSettingsSupported && SecurityManager.IsAdministrator,
            Enabled = (source, states) => IsReady && LicenseNotExpired,
            Command = (source) =>
            {
                ActionManager.DataSourceSystemPermissions();
            }
        });

        private static ActionState securityGroupsState;
        public static ActionState SecurityGroupsState => securityGroupsState ?? (securityGroupsState = new ActionState
        {
            Visible = (source, states) => ConnectionManager.DataSource is { Security: { IsSupported: true } } && !OfflineManager.IsOffline && DataSourceManager.DataSource is not null && ConnectionManager.DataSource.Security is { IsSecurityGroupSupported: true } && ConnectionManager.DataSourceSettings.UseLegacySecurity && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ManageSecurityGroups),
            Enabled = (source, states) => IsReady && LicenseNotExpired,
            Command = (source) =>
            {
                ActionManager.SecurityGroupsManagement();
            }
        });

        private static ActionState deleteConnectionState;
        /// <summary>
        /// Enabled needs at least one selected connection or a current group connection, delete
        /// rights on ConnectionWithGroup, and no cross-department group. Entries checked out by
        /// another user block deletion unless a group or the root is selected. Subscription and
        /// repository lock are not part of this rule.
        /// </summary>
        public static ActionState DeleteConnectionState => deleteConnectionState ?? (deleteConnectionState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && (states.CurrentConnections.Length > 0 || source.CurrentGroupConnection != null) && SecurityManager.EnableDelete(states.ConnectionWithGroup) && !states.HasCrossDepartmentGroup && (!states.ContainsCheckedOutByOtherUser || states.IsGroupSelected || states.IsRootSelected),
            Command = ActionManager.DeleteConnections
        });

        private static ActionState forumState;
        public static ActionState ForumState => forumState ?? (forumState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.ShowForum();
            }
        });

        private static ActionState helpOnlineState;
        public static ActionState HelpOnlineState => helpOnlineState ?? (helpOnlineState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.ShowHelp();
            }
        });

        private static ActionState homePageState;
        public static ActionState HomePageState => homePageState ?? (homePageState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.ShowHome();
            }
        });

        private static ActionState openedConnectionState;
        public static ActionState OpenedConnectionState => openedConnectionState ?? (openedConnectionState = new ActionState
        {
            Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager,
            Command = (source) =>
            {
                UIManager.ViewMode = ViewMode.OpenedEntries;
            }
        });

        private static ActionState openSessionState;

        public static ActionState OpenSessionState => openSessionState ?? (openSessionState = new ActionState
        {
            Visible = (source, states) => states.SupportOpen && !states.IsContact,
            Enabled = (source, states) =>
            {
                // Each nested level must pass before it falls through to the return. First comes
                // open support together with add-on support for the connection's descriptor. Next,
                // check-out permission, administrator rights, or a document whose required
                // check-out is fulfilled. Then readiness and the subscription. The result finally
                // comes down to the repository lock, and any failed level returns false.
                if (states.SupportOpen && SupportManager.IsAddSupport(ConnectionTypeManager.GetDescriptor(states.Connection)))
                {
                    if (IsActionAllowedByCheckOut(states) || SecurityManager.IsAdministrator || (states.IsDocument && states.IsRequiredCheckOutFulfilled))
                    {
                        if (IsReadyOrOffline && LicenseNotExpired)
                        {
                            return !RepositoryManager.IsLocked;
                        }
                    }
                }

                return false;
            },
            Command = (source) =>
            {
                // Normal mode opens every selected connection through the shared open path.
                // Fullscreen, embedded and external differ only in the mode passed.
                ActionManager.OpenConnections(OpenConnectionMode.Normal, source);
            }
        });

        private static ActionState closeSessionState;
        public static ActionState CloseSessionState => closeSessionState ?? (closeSessionState = new ActionState
        {
            Visible = (source, states) => !states.IsDataEntry && states.CanCloseConnection,
            Command = (source) =>
            {
                // Visibility alone gates closing; no Enabled rule is given. Data entries never
                // show it.
                ActionManager.CloseConnection(source);
            }
        });

        private static ActionState openFullscreenState;
        /// <summary>
        /// Visible needs exactly one selected connection whose type and subtype support full
        /// screen, and check-out must also allow it. HasConnection precedes the reads of
        /// states.Connection.
        /// </summary>
        public static ActionState OpenFullscreenState => openFullscreenState ?? (openFullscreenState = new ActionState
        {
            Visible = (source, states) => states.IsSingle && states.HasConnection && ConnectionTypeManager.SupportFullScreen(states.Connection.ConnectionType, states.Connection.ConnectionSubType) && IsActionAllowedByCheckOut(states),
            Command = (source) =>
            {
                ActionManager.OpenConnections(OpenConnectionMode.FullScreen, source);
            }
        });

        private static ActionState editConnectionState;
        /// <summary>
        /// Enabled parses as (single non-root OR group non-root OR CanEditRoot) AND CanEdit, OR
        /// (root selected AND CanEditRoot), because &amp;&amp; binds tighter than ||. For example,
        /// with root selected, CanEdit false and CanEditRoot true, the second branch passes. The
        /// result is then combined with the support, readiness, check-out (or group or
        /// administrator) and offline-mode checks.
        /// </summary>
        public static ActionState EditConnectionState => editConnectionState ?? (editConnectionState = new ActionState
        {
            Visible = (source, states) =>
            {
                // External repositories hide the edit action entirely, whatever the Enabled rule
                // would give.
                return !states.IsExternalRepository;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked
                && ((states.IsSingle && (!source.IsConnectionRootSelected) || (states.IsGroupSelected && !source.IsConnectionRootSelected) || states.CanEditRoot) && states.CanEdit || (source.IsConnectionRootSelected && states.CanEditRoot))
                && (IsActionAllowedByCheckOut(states) || states.IsGroupSelected || SecurityManager.IsAdministrator)
                && IsActionAllowedInOfflineMode(states),
            Command = (source) =>
            {
                ActionManager.EditConnection(source);
            }
        });

        private static ActionState editRootState;
        /// <summary>
        /// Shown only in the all, opened, history and favorites views, and only with the
        /// ManageRootProperties right. Whether it is clickable depends solely on
        /// RootConnectionManager.CanEditRoot.
        /// </summary>
        public static ActionState EditRootState => editRootState ?? (editRootState = new ActionState
        {
            Visible = (source, states) => ((UIManager.ViewMode == ViewMode.AllEntries) || (UIManager.ViewMode == ViewMode.OpenedEntries) || (UIManager.ViewMode == ViewMode.SessionHistory) || (UIManager.ViewMode == ViewMode.ShowFavorites)) && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ManageRootProperties),
            Enabled = (source, states) => RootConnectionManager.CanEditRoot,
            Command = (source) =>
            {
                ActionManager.EditRootSettings();
            }
        });

        private static ActionState openEmbeddedState;
        /// <summary>
        /// Visibility is the only gate. It combines embedded-open support with the check-out rule.
        /// </summary>
        public static ActionState OpenEmbeddedState => openEmbeddedState ?? (openEmbeddedState = new ActionState
        {
            Visible = (source, states) => states.SupportOpenEmbedded && IsActionAllowedByCheckOut(states),
            Command = (source) =>
            {
                ActionManager.OpenConnections(OpenConnectionMode.OpenEmbedded, source);
            }
        });

        private static ActionState openExternalState;
        /// <summary>
        /// Visibility is the only gate. It combines external-open support with the check-out rule.
        /// </summary>
        public static ActionState OpenExternalState => openExternalState ?? (openExternalState = new ActionState
        {
            Visible = (source, states) => states.SupportOpenExternal && IsActionAllowedByCheckOut(states),
            Command = (source) =>
            {
                ActionManager.OpenConnections(OpenConnectionMode.OpenExternal, source);
            }
        });

        private static ActionState openFromCredentialEntry;

        /// <summary>
        /// Asks the user to select a credential entry and opens copies of the selected
        /// connections using that credential entry.
        /// </summary>
        public static ActionState OpenFromCredentialEntry => openFromCredentialEntry ?? (openFromCredentialEntry = new ActionState
        {
            Visible = (source, states) => states.CurrentConnections is not null && states.IsSessionType && states.SupportOpen && IsActionAllowedByCheckOut(states),
            Command = (source) =>
            {
                // A null source or selection ends the command before any dialog is shown.
                if (source?.CurrentConnections is null)
                    return;

                // The user picks a credential entry here. A null result, as when nothing is
                // chosen, ends the command without opening anything.
                var credentialEntry = UIService.SelectCredential();

                if (credentialEntry is null)
                    return;

                List<Connection> connectionsWithCredentialEntry = new List<Connection>();

                foreach (var connection in source.CurrentConnections)
                {
                    // Null items in the selection are skipped, so they never reach Copy.
                    if (connection is null)
                        continue;

                    // Each connection is copied so that the chosen credential is applied to the
                    // copy, and the entry in CurrentConnections is not modified.
                    var connectionWithCredentialEntry = connection.Copy();
                    connectionWithCredentialEntry.DisableUserSpecificSettings = true;

                    // The selected credential entry is applied to each copy separately, so every
                    // opened session uses the same chosen credential.
                    CredentialTypeManager.ApplyCredentialEntry(credentialEntry, connectionWithCredentialEntry);
                    connectionsWithCredentialEntry.Add(connectionWithCredentialEntry);
                }
                
                // All copies open in one call in Normal mode. For example, three selected items
                // with one null give two opened sessions.
                ActionManager.OpenConnections(connectionsWithCredentialEntry.ToArray(), OpenConnectionMode.Normal);
            }
        });

        private static ActionState passwordGeneratorState;
        public static ActionState PasswordGeneratorState => passwordGeneratorState ?? (passwordGeneratorState = new ActionState
        {
            Command = (source) =>
            {
                UIManager.ShowPasswordGenerator(false,null);
            }
        });

        private static ActionState personalConnectionState;
        /// <summary>
        /// Visible needs a data source and private connection support, both read from the Kernel
        /// services aliased in the using block.
        /// </summary>
        public static ActionState PersonalConnectionState => personalConnectionState ?? (personalConnectionState = new ActionState
        {
            Visible = (source, states) => DataSourceService.DataSource != null && PrivateConnectionService.IsSupported,
            Command = (source) =>
            {
                UIManager.ViewMode = ViewMode.PersonalEntries;
            }
        });

        private static ActionState registerVersionState;
        public static ActionState RegisterVersionState => registerVersionState ?? (registerVersionState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.RegisterVersion();
            }
        });

        private static ActionState renameConnectionState;
        /// <summary>
        /// The first term parses as (IsSingle AND HasConnection) OR IsGroupSelected. Rename also
        /// needs edit rights, check-out and offline permission, a non-root selection, readiness,
        /// and a tree source. IsTreeSource makes sure in-place rename starts only from a tree, or
        /// from a null source while the main window has one.
        /// </summary>
        public static ActionState RenameConnectionState => renameConnectionState ?? (renameConnectionState = new ActionState
        {
            Enabled = (source, states) => (states.IsSingle && states.HasConnection || states.IsGroupSelected)
                && states.CanEdit
                && IsActionAllowedByCheckOut(states)
                && IsActionAllowedInOfflineMode(states)
                && !states.IsRootSelected
                && IsTreeSource(source)
                && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = ActionManager.BeginRename
        });

        private static ActionState reportsState;
        /// <summary>
        /// Visible needs report support and the ShowReports role right. Enabled needs full
        /// readiness, so offline mode disables it.
        /// </summary>
        public static ActionState ReportsState => reportsState ?? (reportsState = new ActionState
        {
            Visible = (source, states) => ReportManager.IsSupported && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ShowReports),
            Enabled = (source, states) => IsReady && LicenseNotExpired,
            Command = (source) =>
            {
                ReportManager.SelectReport();
            }
        });

        private static ActionState resetLayoutState;
        public static ActionState ResetLayoutState => resetLayoutState ?? (resetLayoutState = new ActionState
        {
           Command = (source) =>
            {
                // Rebuilds the main window's layout through FrmMain. This does not touch the data
                // source.
                UIManager.FrmMain.ReinitializeWindow();
            }
        });


        private static ActionState importState;
        /// <summary>
        /// Only an Enabled rule is defined; this state has no Command.
        /// </summary>
        public static ActionState ImportState => importState ?? (importState = new ActionState
        {
            Enabled = (source, states) => IsReady && LicenseNotExpired
        });

        private static ActionState importConnectionState;
        /// <summary>
        /// Readiness is read from ConnectionManager.IsReady directly, without the
        /// RegistrationService check. Import is refused in the favorites, recent and opened views
        /// and offline. It passes with import rights or inside the private vault, unless policy
        /// disables import there. Example: private vault current, CanImport false, policy flag off
        /// gives true for those terms.
        /// </summary>
        public static ActionState ImportConnectionState => importConnectionState ?? (importConnectionState = new ActionState
        {
            Enabled = (source, states) => !RegistrationManager.SubscriptionExpired && ConnectionManager.IsReady && !FavoriteManager.IsCurrent
                && !MRUConnectionManager.IsCurrent && !OpenedConnectionManager.IsCurrent && !OfflineManager.IsOffline
                && SecurityManager.EnableAdd(states.ConnectionWithGroup, states.IsRootSelected)
                && (SecurityManager.CanImport || PrivateConnectionManager.IsCurrent)
                && (!(PolicyManager.Policy.DisableImportInPrivateVault && PrivateConnectionManager.IsCurrent))
                && states.IsAllowedByPrivateVaultCredentialPolicy,
            Command = (source) =>
            {
                SessionMenuManager.DoImport();
            }
        });

        private static ActionState exportState;
        /// <summary>
        /// &amp;&amp; binds before ||, so OfflineManager.AllowExport alone enables this state even
        /// when the app is not ready or the subscription has expired.
        /// </summary>
        public static ActionState ExportState => exportState ?? (exportState = new ActionState
        {
            Enabled = (source, states) => IsReady && LicenseNotExpired || OfflineManager.AllowExport
        });

        private static ActionState exportSelectionState;
        /// <summary>
        /// The Length test is evaluated before IsNullOrEmpty. The only difference from the XML
        /// variant, apart from that extra check, is the false argument passed to
        /// ExportCurrentConnections.
        /// </summary>
        public static ActionState ExportSelectionState => exportSelectionState ?? (exportSelectionState = new ActionState
        {
            Enabled = (source, states) => states.CurrentConnectionsWithGroups.Length > 0 && ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent),
            Command = (source) =>
            {
                // False here, against true in ExportSelectionXmlState, is the one argument that
                // separates the two exports.
                ActionManager.ExportCurrentConnections(source, false);
            }
        });

        private static ActionState exportSelectionXmlState;
        public static ActionState ExportSelectionXmlState => exportSelectionXmlState ?? (exportSelectionXmlState = new ActionState
        {
            Enabled = (source, states) => ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent),
            Command = (source) =>
            {
                ActionManager.ExportCurrentConnections(source, true);
            }
        });

        private static ActionState exportAllConnectionsState;
        /// <summary>
        /// The grouped term needs readiness, a non-empty selection and export rights, or the
        /// private vault. OfflineManager.AllowExport alone also enables it; the XML variant has no
        /// such offline alternative.
        /// </summary>
        public static ActionState ExportAllConnectionsState => exportAllConnectionsState ?? (exportAllConnectionsState = new ActionState
        {
            Enabled = (source, states) => (ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent)) || OfflineManager.AllowExport,
            Command = (source) =>
            {
                // A declined confirmation returns before ExportAllConnections, so nothing is
                // written.
                if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExportAllEntries, false, MessageBoxIcon.Information))
                    return;

                ActionManager.ExportAllConnections(false);
            }
        });

        private static ActionState exportAllConnectionsXmlState;
        public static ActionState ExportAllConnectionsXmlState => exportAllConnectionsXmlState ?? (exportAllConnectionsXmlState = new ActionState
        {
            Enabled = (source, states) => ConnectionManager.IsReady && !states.CurrentConnectionsWithGroups.IsNullOrEmpty() && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent),
            Command = (source) =>
            {
                // The same confirmation guards the export run with the true argument.
                if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExportAllEntries, false, MessageBoxIcon.Information))
                    return;

                ActionManager.ExportAllConnections(true);
            }
        });

        private static ActionState refreshState;
        /// <summary>
        /// Enabled whenever any data source is set, even when it is not ready. The four flags are
        /// passed by position to RefreshConnections.
        /// </summary>
        public static ActionState RefreshState => refreshState ?? (refreshState = new ActionState
        {
            Enabled = (source, states) => ConnectionManager.DataSource != null,
            Command = (source) =>
            {
                ActionManager.RefreshConnections(false, false, true, false);
            }
        });

        private static ActionState dataSourcesState;
        public static ActionState DataSourcesState => dataSourcesState ?? (dataSourcesState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.EditDataSource();
            }
        });

        private static ActionState optionsState;
        public static ActionState OptionsState => optionsState ?? (optionsState = new ActionState
        {
            Command = (source) =>
            {
               // Only the constructor is called. Unlike the other windows in this class, the
               // command calls no Run or Destroy.
               new PreferencesWindow();
            }
        });

        private static ActionState myAccountInfoState;
        /// <summary>
        /// Only an Enabled rule is defined, needing full readiness and an active subscription;
        /// there is no Command.
        /// </summary>
        public static ActionState MyAccountInfoState => myAccountInfoState ?? (myAccountInfoState = new ActionState
        {
            Enabled = (source, states) => IsReady && LicenseNotExpired
        });

        private static ActionState dashlaneMyAccountSettingsState;
        public static ActionState DashlaneMyAccountSettingsState => dashlaneMyAccountSettingsState ?? (dashlaneMyAccountSettingsState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired,
            Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager && !RegistrationManager.IsFreeEdition,
            Command = (source) =>
            {
                // The variable is declared outside the try so the finally can reach it. The ?.
                // covers the case where the constructor throws and the variable is still null.
                DashlaneMyAccountSettingsWindow dashlaneSettingsWindow = null;
                try
                {
                    dashlaneSettingsWindow = new DashlaneMyAccountSettingsWindow();
                    // Run returns when the dialog closes, and only then does the finally block
                    // destroy the window.
                    dashlaneSettingsWindow.Run();
                }
                finally
                {
                    dashlaneSettingsWindow?.Destroy();
                }
            }
        });

        private static ActionState pleasantPasswordMyAccountSettingsState;
        public static ActionState PleasantPasswordMyAccountSettingsState => pleasantPasswordMyAccountSettingsState ?? (pleasantPasswordMyAccountSettingsState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired,
            Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager && !RegistrationManager.IsFreeEdition,
            Command = (source) =>
            {
                // Here the window is created, run and destroyed in sequence. Destroy is reached
                // only if Run returns normally.
                var pleasantPasswordserverSettingsWindow = new PleasantPasswordMyAccountSettingsWindow();
                pleasantPasswordserverSettingsWindow.Run();
                pleasantPasswordserverSettingsWindow.Destroy();
            }
        });

        private static ActionState pmProUserSettingsManagerState;
        public static ActionState PMProUserSettingsManagerState => pmProUserSettingsManagerState ?? (pmProUserSettingsManagerState = new ActionState
        {
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired,
            Visible = (source, states) => ApplicationManager.IsRemoteDesktopManager && !RegistrationManager.IsFreeEdition,
            Command = (source) =>
            {
                // A failed enterprise validation ends the command before any window is created.
                if (!RegistrationService.ValidateEnterprise())
                    return;

                PMProMyAccountSettingsWindow pmViewSettingsWindow = null;
                try
                {
                    // The window is built with a false argument, then run modally, and destroyed
                    // in the finally whether Run returns or throws.
                    pmViewSettingsWindow = new PMProMyAccountSettingsWindow(false);
                    pmViewSettingsWindow.Run();
                }
                finally
                {
                    pmViewSettingsWindow?.Destroy();
                }
            }
        });

        private static ActionState exitState;
        public static ActionState ExitState => exitState ?? (exitState = new ActionState
        {
            Command = (source) =>
            {
               // The command has no Enabled or Visible rule, so exit does not depend on readiness
               // or licensing.
               ActionManager.QuitApplication();
            }
        });

        private static ActionState viewLogState;
        public static ActionState ViewLogState => viewLogState ?? (viewLogState = new ActionState
        {
            Command = (source) =>
            {
                ActionManager.ApplicationLogs();
            }
        });


        private static ActionState updateDocumentState;
        /// <summary>
        /// Shown for exactly one document. The UpdateDocument method group receives the source
        /// itself.
        /// </summary>
        public static ActionState UpdateDocumentState => updateDocumentState ?? (updateDocumentState = new ActionState
        {
            Visible = (source, states) => states.IsSingle && states.IsDocument,
            Command = ActionManager.UpdateDocument
        });

        private static ActionState saveDocumentAsState;
        /// <summary>
        /// Visibility needs a single document that allows export, or an administrator.
        /// States.SingleConnection.Document is read only after IsSingle and IsDocument pass.
        /// </summary>
        public static ActionState SaveDocumentAsState => saveDocumentAsState ?? (saveDocumentAsState = new ActionState
        {
            Visible = (source, states) => states.IsSingle && states.IsDocument && (states.SingleConnection.Document.AllowExport || SecurityManager.IsAdministrator),
            Command = (source) =>
            {
                // A second, runtime check. Anything other than CanExecuteResult.Ok shows an error
                // message and skips the export, even though the item was visible.
                if (SecurityRoleManager.CanExecute(source.CurrentConnection, false) != CanExecuteResult.Ok)
                {
                    UIManager.ShowErrorMessage(MsgResources.UnableToExecuteAction);
                    return;
                }

                ActionManager.ExportDocumentAs(source, true);
            }
        });

        private static ActionState viewPasswordState;
        public static ActionState ViewPasswordState => viewPasswordState ?? (viewPasswordState = new ActionState
        {
            Visible = (source, states) =>
            {
                // Same fixed-ID test as the copy actions. A match hides viewing the password.
                var IsVaultEntry = states.CurrentConnection != null && states.CurrentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                // The visibility rule is the same as ClipboardPasswordState's, term for term, so
                // viewing and copying the password appear together.
                return OptionManager.Options.CredentialCopyOption != CredentialCopyOptionMode.User
                && states.ConnectionWithGroup != null && !states.IsSessionScriptTools
                && states.IsSingle && !states.IsGroupSelected && !states.IsContact && !states.IsDocument
                && !states.IsPlayList
                && IsActionAllowedByCheckOut(states)
                && states.CanCopyPassword
                && !IsVaultEntry;
            },
            Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = (source) =>
            {
                // The password is viewed synchronously for every credential type; there is no
                // background branch as in the copy commands.
                ActionManager.ViewPassword(source.CurrentConnection);
            }
        });

        private static ActionState expandAllState;
        /// <summary>
        /// Shown for a tree source or in the private vault. The command uses the main window's
        /// TreeSource, not the passed source, so it also works when the source is not a tree.
        /// </summary>
        public static ActionState ExpandAllState => expandAllState ?? (expandAllState = new ActionState
        {
            Visible = (source, states) => IsTreeSource(source) || PrivateConnectionManager.IsCurrent,
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = (source) =>
            {
                ActionManager.ExpandAll(UIManager.FrmMain.TreeSource);
            }
        });

        private static ActionState collapseAllState;
        public static ActionState CollapseAllState => collapseAllState ?? (collapseAllState = new ActionState
        {
            Visible = (source, states) => IsTreeSource(source) || PrivateConnectionManager.IsCurrent,
            Enabled = (source, states) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked,
            Command = (source) =>
            {
                // Like expand, this acts on UIManager.FrmMain.TreeSource rather than on the source
                // argument.
                ActionManager.CollapseAll(UIManager.FrmMain.TreeSource);
            }
        });

        private static ActionState lockApplicationState;
        public static ActionState LockApplicationState => lockApplicationState ?? (lockApplicationState = new ActionState
        {
            Visible = (source, states) => !OptionManager.Options.DisableLockFileMenu,
            Command = (source) =>
            {
                // Locking is hidden only when the DisableLockFileMenu option is set; no Enabled
                // rule is given.
                LockService.Lock(true);
            }
        });

        private static ActionState showQuickConnectState;
        /// <summary>
        /// Visible always returns true, and no Enabled rule is given, so quick connect is always
        /// offered.
        /// </summary>
        public static ActionState ShowQuickConnectState => showQuickConnectState ?? (showQuickConnectState = new ActionState
        {
            Visible = (source, states) => true,
            Command = (source) =>
            {
                ActionManager.ShowQuickConnect();
            }
        });

        /// <summary>
        /// The same readiness, subscription and lock combination used inline by many Enabled rules.
        /// Here it feeds the local favorites visibility tests.
        /// </summary>
        private static bool AllowEnabledEvenOffline => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked;

		private static ActionState propertiesState;
        /// <summary>
        /// Shown only when the ContextMenuIncludeProperties option is on. Enabled repeats
        /// EditConnectionState's rule exactly, so properties and edit are enabled together.
        /// </summary>
        public static ActionState PropertiesState => propertiesState ?? (propertiesState = new ActionState
        {
            Visible = (source, states) => OptionManager.Options.ContextMenuIncludeProperties,
            Enabled = (source, states) => states.CurrentConnectionSupported && IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked
                && ((states.IsSingle && (!source.IsConnectionRootSelected) || (states.IsGroupSelected && !source.IsConnectionRootSelected) || states.CanEditRoot) && states.CanEdit || (source.IsConnectionRootSelected && states.CanEditRoot))
                && (IsActionAllowedByCheckOut(states) || states.IsGroupSelected || SecurityManager.IsAdministrator)
                && IsActionAllowedInOfflineMode(states),
            Command = (source) =>
            {
                // A root selection opens the root settings, except inside the private vault, where
                // even the root goes through EditConnection.
                if (source.IsConnectionRootSelected && !PrivateConnectionManager.IsCurrent)
                {
                    ActionManager.EditRootSettings();
                }
                else
                {
                    ActionManager.EditConnection(source);
                }
            }
        });

        private static ActionState addToLocalFavoritesState;
        /// <summary>
        /// Add and remove are exclusive because their visibility tests differ only in the
        /// IsLocalFavorite result. Both also need a non-root, non-child selection, local favorites
        /// allowed, and the app online and outside the private vault.
        /// </summary>
        public static ActionState AddToLocalFavoritesState => addToLocalFavoritesState ?? (addToLocalFavoritesState = new ActionState
        {
            Visible = (source, states) => !FavoriteManager.IsLocalFavorite(source.CurrentConnection) && !states.IsRootSelected && !states.IsChildSelected && states.CurrentConnectionsWithGroups.Length > 0 && FavoriteManager.AllowLocalFavorites && !ConnectionManager.DataSourceSettings.DisableLocalFavorites && !PrivateConnectionManager.IsCurrent && !OfflineManager.IsOffline && states.CurrentConnectionSupported && AllowEnabledEvenOffline,
            Command = ActionManager.AddToLocalFavorite
        });

        private static ActionState removeFromLocalFavoritesState;
        /// <summary>
        /// This is the mirror of AddToLocalFavoritesState: shown only when the current connection
        /// already is a local favorite.
        /// </summary>
        public static ActionState RemoveFromLocalFavoritesState => removeFromLocalFavoritesState ?? (removeFromLocalFavoritesState = new ActionState
        {
            Visible = (source, states) => FavoriteManager.IsLocalFavorite(source.CurrentConnection) && !states.IsRootSelected && !states.IsChildSelected && states.CurrentConnectionsWithGroups.Length > 0 && FavoriteManager.AllowLocalFavorites && !ConnectionManager.DataSourceSettings.DisableLocalFavorites && !PrivateConnectionManager.IsCurrent && !OfflineManager.IsOffline && states.CurrentConnectionSupported && AllowEnabledEvenOffline,
            Command = ActionManager.RemoveFromLocalFavorite
        });

        /// <summary>
        /// True only when both the registration service and the connection manager are ready.
        /// Registration is checked first, so its failure decides the result alone.
        /// </summary>
        private static bool IsReady
        {
            get
            {
                if (!RegistrationService.IsReady)
                    return false;

                return ConnectionManager.IsReady;
            }
        }

        /// <summary>
        /// Same registration gate as IsReady, but it accepts an offline data source through
        /// ConnectionManager.IsReadyOrOffline.
        /// </summary>
        private static bool IsReadyOrOffline
        {
            get
            {
                if (!RegistrationService.IsReady)
                    return false;

                return ConnectionManager.IsReadyOrOffline;
            }
        }

        private static bool LicenseNotExpired => !RegistrationManager.SubscriptionExpired;


        /// <summary>
        /// Root selections always pass. Otherwise an item checked out by another user blocks the
        /// action unless a group is selected, and a required check-out must be fulfilled in every
        /// case. Example: a single entry checked out elsewhere gives false; a group with such a
        /// child and a fulfilled check-out gives true.
        /// </summary>
        private static bool IsActionAllowedByCheckOut(ConnectionControlStates states)
        {
            if (states.IsRootSelected)
                return true;


            return (!states.ContainsCheckedOutByOtherUser || states.IsGroupSelected) && states.IsRequiredCheckOutFulfilled;
        }

        /// <summary>
        /// Online, this is always true. Offline, the selection must report IsAllowOffline. For
        /// example, offline with IsAllowOffline false gives false.
        /// </summary>
        private static bool IsActionAllowedInOfflineMode(ConnectionControlStates states)
        {
            return (states.IsAllowOffline && OfflineManager.IsOffline) || !OfflineManager.IsOffline;
        }

        /// <summary>
        /// A null source falls back to whether the main window has a tree source. Otherwise only an
        /// ITreeConnectionSource counts.
        /// </summary>
        private static bool IsTreeSource(IConnectionSource source)
        {
            if (source == null)
                return UIManager.FrmMain.TreeSource != null;
            
            return source is ITreeConnectionSource;
        }
    }
}
