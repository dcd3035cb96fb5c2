using System;
using System.Globalization;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    // Shows the entry's SSH gateway settings in the widgets (the reverse of Save): where the gateway's credentials
    // come from (typed here, or a credential entry of the vault), host, port and the typed credentials.
    public partial class SshShellConnectionSettingsGatewayView
    {
        private void LoadSettings(Connection connection)
        {
            var terminal = connection.Terminal;
            this.ckbUseSSHGateway.Active = terminal.UseSSHGateway;

            // Only two credential sources are offered.
            var custom = this.credentialsStore.AppendValues(UIResources.lblCustom, CredentialMode.SAVE_WITH_CONNECTION, ToolCredentialSource.Custom);
            var repository = this.credentialsStore.AppendValues(UIResources.lblCredential, CredentialMode.USE_CREDENTIAL_REPOSITORY, ToolCredentialSource.CredentialEntry);
            // Any source other than CredentialEntry shows as Custom.
            this.cbCredentials.SetActiveIter(terminal.SSHGatewayCredentialSource == ToolCredentialSource.CredentialEntry ? repository : custom);

            // Credential entries are listed by display name, case-insensitive in the current
            // culture.
            var credentials = ConnectionService.Connections
                .Where(value => value.ConnectionType == ConnectionType.Credential)
                .OrderBy(value => value.ToString(), StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            foreach (var credential in credentials)
            {
                var iter = this.credentialRepositoryStore.AppendValues(credential.ToString(), credential);
                // Matched by comparing the ID as text; if no entry matches, no row is made active.
                if (credential.ID.ToString() == terminal.SSHGatewayCredentialConnectionID)
                {
                    this.cbCredentialRepository.SetActiveIter(iter);
                }
            }

            this.txtHost.Text = terminal.SSHGatewayHost ?? string.Empty;
            // A zero or negative stored port falls back to the default, e.g. 0 gives DEFAULT_PORT.
            this.port = terminal.SSHGatewayPort > 0 ? terminal.SSHGatewayPort : DEFAULT_PORT;
            if (this.port != DEFAULT_PORT)
            {
                this.butPort.Label = this.port.ToString(CultureInfo.InvariantCulture);
            }

            this.txtUsername.Text = terminal.SSHGatewayUsername ?? string.Empty;
            this.txtPassword.Text = terminal.SSHGatewayPassword ?? string.Empty;

            // Runs both handlers once, so the widgets' state matches the loaded values.
            this.OnConnectThroughSSHToggle(this, EventArgs.Empty);
            this.OnCredentialsChange(this, EventArgs.Empty);
        }
    }
}
