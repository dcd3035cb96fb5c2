/*
 * Builds a GTK settings page for root-level options of a connection: four permission checkboxes
 * and a data-version label. The constructor loads the widgets and restricts the options to
 * administrators outside the private connection. It then fills the checkboxes from
 * connection.Root, and Save copies their four states back.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;



namespace Client.Views.Connections
{
    public class ConnectionRootSettingsView : Grid, ISettingPage
    {
        #region Private Members

        [Builder.Object] private readonly CheckButton chkAllowRTFDescription;
        [Builder.Object] private readonly CheckButton chkAllowClearPasswordHistory;
        [Builder.Object] private readonly CheckButton chkAllowDataEntryMultiSelect;
        [Builder.Object] private readonly CheckButton chkAllowInformationNote;
        [Builder.Object] private readonly Label lblVersion;
        private readonly Connection connection;

        #endregion

        #region Constructors

        public ConnectionRootSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionRootSettingsView"))
        {
        }

        private ConnectionRootSettingsView(Connection connection, Builder builder) : base(
            builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // For non-administrators, or while the private connection is current, the RTF box
            // stays visible but insensitive and the other three are hidden. Save still writes all
            // four Active values, so the hidden ones write back what was loaded.
            this.chkAllowRTFDescription.Sensitive = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;
            this.chkAllowClearPasswordHistory.Visible = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;
            this.chkAllowDataEntryMultiSelect.Visible = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;
            this.chkAllowInformationNote.Visible = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;

            this.LoadSettings();
        }

        #endregion

        #region ISettingPage Implementation

        public bool Save()
        {
            connection.Root.AllowRTF = this.chkAllowRTFDescription.Active;
            connection.Root.AllowClearPasswordHistory = this.chkAllowClearPasswordHistory.Active;
            connection.Root.AllowDataEntryMultiSelect = this.chkAllowDataEntryMultiSelect.Active;
            connection.Root.AllowInformationNote = this.chkAllowInformationNote.Active;

            return true;
        }

        #endregion

        #region Private Methods

        private void LoadSettings()
        {
            // Forced off while the private connection is current. Because Save writes Active back,
            // saving there stores AllowRTF as false.
            this.chkAllowRTFDescription.Active = connection.Root.AllowRTF && !PrivateConnectionManager.IsCurrent;
            this.chkAllowClearPasswordHistory.Active = connection.Root.AllowClearPasswordHistory;
            this.chkAllowDataEntryMultiSelect.Active = connection.Root.AllowDataEntryMultiSelect;
            this.chkAllowInformationNote.Active = connection.Root.AllowInformationNote;
            // For a DataVersion of 5, the label reads the localized prefix followed by ": 1.5".
            lblVersion.Text = UIResources.lblDataVersion + ": 1." + connection.Root.DataVersion.ToString();
        }

        #endregion
    }
}
