using System.Globalization;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
    // Shows the entry's Wayk settings in the widgets (the reverse of Save).
    public partial class WaykConnectionSettingsView
    {
        private void LoadSettings(Connection connection)
        {
            this.txtHost.Text = connection.Wayk.Host ?? string.Empty;
            this.port = connection.Wayk.Port;
            // The port button keeps its own label for the default port and shows the number only
            // for any other port.
            if (this.port != DEFAULT_PORT)
            {
                this.butPort.Label = this.port.ToString(CultureInfo.InvariantCulture);
            }

            this.txtUsername.Text = connection.Wayk.Username ?? string.Empty;
            this.txtPassword.Text = connection.Wayk.Password ?? string.Empty;

            EnumHelper.PopulateLocalized<WaykDenSource>(this.cbWaykDenSource, value => value == connection.Wayk.WaykDenSource);
            EnumHelper.PopulateLocalized<WaykAuthType>(this.cbAuthType, value => value == connection.Wayk.PreferredAuthType);
            EnumHelper.PopulateLocalized<WaykQualityMode>(this.cbQualityMode, value => value == connection.Wayk.QualityMode);

            // Runs the handler once so the widgets that depend on the auth type match the loaded
            // value.
            this.OnPreferredAuthTypeChange(this, System.EventArgs.Empty);
        }
    }
}
