/*
 * Exposes ConnectionOverrideManager's per-user and per-installation credential overrides, chosen
 * by an OverrideMode, and adds one editing workflow. EditConnectionOverride shows a clone of the
 * entry with its current override already applied. When the dialog returns OK, it stores an
 * override built from the edited clone against the original entry. The dialog never works on the
 * live entry.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Overrides of entries' credentials for the user or this installation (see <see cref="ConnectionOverrideManager"/>).</summary>
    public class ConnectionOverrideService : IConnectionOverrideService
    {
        public string ServiceName => nameof(ConnectionOverrideService);

        public bool ConnectionLocalOverrideEnabled => ConnectionOverrideManager.ConnectionLocalOverrideEnabled;

        public bool ConnectionUserOverrideEnabled => ConnectionOverrideManager.ConnectionUserOverrideEnabled;

        public string ConnectionUserOverridesSaverString
        {
            get => ConnectionOverrideManager.ConnectionUserOverridesSaverString;
            // The setter writes straight through to the manager, so the service holds no copy of
            // the string.
            set => ConnectionOverrideManager.ConnectionUserOverridesSaverString = value;
        }

        public void AddConnectionOverride(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode overrideMode)
        {
            ConnectionOverrideManager.AddConnectionOverride(connection, connectionOverride, overrideMode);
        }

        public void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true)
        {
            ConnectionOverrideManager.ApplyOverride(connection, mode, applyCredentials);
        }

        /// <summary>
        /// Lets the user edit the credentials of the entry for himself (or this installation): a copy of the entry,
        /// with the current override applied, is edited; its credentials become the override.
        /// </summary>
        public void EditConnectionOverride(Connection currentConnection, OverrideMode overrideMode)
        {
            if (currentConnection == null)
            {
                return;
            }

            // Cloning first keeps both the applied override and the dialog's edits off the live
            // entry. Only the AddConnectionOverride call below touches it.
            Connection copy = currentConnection.Clone();
            ConnectionOverrideManager.ApplyOverride(copy, overrideMode);
            // Any result other than OK, such as a cancel or a closed dialog, leaves the stored
            // overrides as they were.
            if (Kernel.ActionService.EditConnection(copy, false, false, ConnectionEditMode.Normal) != DialogResult.OK)
            {
                return;
            }

            // The override is taken from the whole edited copy through FromConnection and filed
            // under the original entry for the same mode that was applied before editing.
            ConnectionOverrideManager.AddConnectionOverride(currentConnection, BaseConnectionOverride.FromConnection(copy), overrideMode);
        }

        public BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode)
        {
            return ConnectionOverrideManager.GetConnectionOverride(connection, mode);
        }

        public ConnectionSettingOverrideMode GetOverrideMode(Connection connection)
        {
            return ConnectionOverrideManager.GetOverrideMode(connection);
        }

        public bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Both)
        {
            // With the default mode Both, an override of either kind counts.
            return ConnectionOverrideManager.HasCredentialsOverride(connection, mode);
        }

        public bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Both)
        {
            return ConnectionOverrideManager.HasOverride(connection, mode);
        }
    }
}
