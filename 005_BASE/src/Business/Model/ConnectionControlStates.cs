/*
 * Captures a selection source's current entry, its entries, its entries with folders and its two
 * selection flags once, in the constructor, and keeps those values for the life of the object. A
 * null source, or null lists from it, gives an empty selection. The derived properties combine
 * these stored values with static managers and services. Those calls are made again on every read
 * and their results are not cached, so each read repeats the lookups.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    // What can be done with the current selection of a view (a tree, the main form, a dashboard): the action states
    // of the menus and buttons read it once per refresh.
    public class ConnectionControlStates
    {
        /// <summary>
        /// An empty array has no elements to change, so one instance is shared by all objects. It
        /// stands in for null lists so that Length, Any and All never meet null.
        /// </summary>
        private static readonly Connection[] none = new Connection[0];

        /// <summary>
        /// The source may be null. Each property then falls back to null, the empty array or false.
        /// </summary>
        public ConnectionControlStates(IConnectionSource source)
        {
            this.CurrentConnection = source?.CurrentConnection;
            this.CurrentConnections = source?.CurrentConnections ?? none;
            this.CurrentConnectionsWithGroups = source?.CurrentConnectionsWithGroups ?? none;
            this.ConnectionWithGroup = source?.CurrentConnectionWithGroup;
            this.IsGroupSelected = source?.IsGroupSelected ?? false;
            this.IsRootSelected = source?.IsConnectionRootSelected ?? false;
        }

        public Connection CurrentConnection { get; }

        public Connection[] CurrentConnections { get; }

        public Connection[] CurrentConnectionsWithGroups { get; }

        // The selected entry or folder.
        public Connection ConnectionWithGroup { get; }

        // The selected entry (not a folder).
        public Connection Connection => this.CurrentConnection;

        public bool HasConnection => this.Connection != null;

        public bool IsGroupSelected { get; }

        public bool IsRootSelected { get; }

        /// <summary>
        /// Folders count here. One selected folder makes IsSingle true and SingleConnection that
        /// folder, while Connection may still be null.
        /// </summary>
        public bool IsSingle => this.CurrentConnectionsWithGroups.Length == 1;

        public Connection SingleConnection => this.IsSingle ? this.CurrentConnectionsWithGroups[0] : null;

        public bool IsChildSelected => this.ConnectionWithGroup?.IsChild ?? false;

        public bool IsContact => this.IsOfType(ConnectionType.Contact);

        public bool IsDataEntry => this.IsOfType(ConnectionType.DataEntry);

        public bool IsDocument => this.IsOfType(ConnectionType.Document);

        public bool IsPlayList => this.IsOfType(ConnectionType.PlayList);

        public bool IsSessionScriptTools => this.IsOfType(ConnectionType.SessionTool) || this.IsOfType(ConnectionType.SessionScriptTool);

        /// <summary>
        /// All returns true on an empty sequence, so the length check makes an empty selection
        /// false rather than a session type.
        /// </summary>
        public bool IsSessionType => this.CurrentConnections.Length > 0 && this.CurrentConnections.All(c => c.IsSessionType());

        public bool IsExternalRepository => this.ConnectionWithGroup?.IsExternalRepository ?? false;

        /// <summary>
        /// The manager is still asked when nothing is selected. Its second argument is then true,
        /// as it is when the root is selected.
        /// </summary>
        public bool CanAdd => SecurityManager.EnableAdd(this.ConnectionWithGroup, this.IsRootSelected || this.ConnectionWithGroup == null);

        /// <summary>
        /// The null check answers false for an empty selection without calling the manager.
        /// </summary>
        public bool CanEdit => this.ConnectionWithGroup != null && SecurityManager.EnableEdit(this.ConnectionWithGroup);

        public bool CanEditRoot => this.IsRootSelected && RootConnectionManager.CanEditRoot;

        public bool CanCopyDomain => this.HasConnection && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostDomain(this.Connection, false));

        public bool CanCopyPassword => this.HasConnection && SecurityRoleManager.CanViewPassword(this.Connection);

        public bool CanCopyUserName => this.HasConnection && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostUserName(this.Connection, false));

        public bool CanOpenUrl => this.HasConnection && !string.IsNullOrEmpty(ConnectionTypeManager.GetUrl(this.Connection));

        /// <summary>
        /// With nothing selected, Any gives false, so there is nothing to close.
        /// </summary>
        public bool CanCloseConnection => this.CurrentConnections.Any(c => EmbeddedViewService.GetEmbeddedView(c) != null);

        public bool ContainsCheckedOutByOtherUser => this.CurrentConnectionsWithGroups.Any(c => ConnectionStateManager.IsCheckedOutByOtherUser(c, true));

        /// <summary>
        /// All is true on an empty sequence, so an empty selection counts as fulfilled here and as
        /// allowed offline below.
        /// </summary>
        public bool IsRequiredCheckOutFulfilled => this.CurrentConnectionsWithGroups.All(ConnectionStateManager.IsRequiredCheckOutFulfilled);

        public bool IsAllowOffline => this.CurrentConnectionsWithGroups.All(ConnectionStateManager.IsAllowedOffline);

        // Every selected entry has a type this edition supports.
        public bool CurrentConnectionSupported => this.CurrentConnectionsWithGroups.All(c => ConnectionTypeManager.GetDescriptor(c)?.IsSupported ?? false);

        // The type of the selected entry can be added (cloning makes a new entry of that type).
        public bool IsTypeAvailable
        {
            get
            {
                // The null check keeps GetDescriptor from being called without an entry.
                var descriptor = this.ConnectionWithGroup == null ? null : ConnectionTypeManager.GetDescriptor(this.ConnectionWithGroup);
                return descriptor != null && SupportManager.IsAddSupport(descriptor);
            }
        }

        /// <summary>
        /// The type is tested first, so only Document entries reach DocumentTypeManager.
        /// </summary>
        public bool HasEmbeddedDataInAttachment => this.CurrentConnectionsWithGroups.Any(c => c.ConnectionType == ConnectionType.Document && DocumentTypeManager.IsEmbeddedDataInAttachment(c));

        // The selection spans more than one vault.
        public bool HasCrossDepartmentGroup => this.CurrentConnectionsWithGroups.Select(c => c.RepositoryID ?? string.Empty).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1;

        // Entries can be added where the selection is: not in a personal vault that the data source has disabled.
        public bool IsAllowedByPrivateVaultCredentialPolicy => !PrivateConnectionService.IsCurrent || !(DataSourceService.DataSourceSettings?.DisablePrivateVault ?? false);

        /// <summary>
        /// The length check makes an empty selection unsupported, because All alone would give
        /// true.
        /// </summary>
        public bool SupportOpen => this.CurrentConnections.Length > 0 && this.CurrentConnections.All(c => Descriptor(c)?.SupportOpen ?? false);

        /// <summary>
        /// This builds on SupportOpen, so it is false for an empty selection. Every entry's
        /// descriptor must also allow this mode.
        /// </summary>
        public bool SupportOpenEmbedded => this.SupportOpen && this.CurrentConnections.All(c => Descriptor(c)?.SupportEmbedded ?? false);

        public bool SupportOpenExternal => this.SupportOpen && this.CurrentConnections.All(c => Descriptor(c)?.SupportExternal ?? false);

        /// <summary>
        /// The "as" cast gives null for a descriptor of another type. Callers then read it as
        /// unsupported through "?? false".
        /// </summary>
        private static ConnectionTypeDescriptor Descriptor(Connection connection) => ConnectionTypeManager.GetDescriptor(connection) as ConnectionTypeDescriptor;

        /// <summary>
        /// With no selection the left side is null, which equals no enum value, so every IsX type
        /// test gives false.
        /// </summary>
        private bool IsOfType(ConnectionType connectionType) => this.ConnectionWithGroup?.ConnectionType == connectionType;
    }
}
