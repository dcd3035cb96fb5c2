/*
 * Builds a GTK settings page that edits the three custom-field column labels of the connection's
 * tree view. LoadSettings copies the labels from connection.Root into three entries, and Save
 * writes the entry text back unchanged.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionRootUserInterfaceSettingsView : Grid, ISettingPage
    {
        #region Private Members

        [Builder.Object] private readonly Entry txtCustomField1;
        [Builder.Object] private readonly Entry txtCustomField2;
        [Builder.Object] private readonly Entry txtCustomField3;

        private readonly Connection connection;

        #endregion

        #region Constructors

        public ConnectionRootUserInterfaceSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionRootUserInterfaceSettingsView"))
        {
        }

        private ConnectionRootUserInterfaceSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Must follow Autoconnect, because the entry fields it writes to are bound there.
            LoadSettings();
        }

        #endregion

        #region ISettingPage implementation

        public bool Save()
        {
            // The text is stored as typed, so clearing an entry saves an empty label.
            connection.Root.TreeViewCustomField1ColumnLabel = txtCustomField1.Text;
            connection.Root.TreeViewCustomField2ColumnLabel = txtCustomField2.Text;
            connection.Root.TreeViewCustomField3ColumnLabel = txtCustomField3.Text;

            return true;
        }

        #endregion

        #region Private Methods

        private void LoadSettings()
        {
            txtCustomField1.Text = connection.Root.TreeViewCustomField1ColumnLabel;
            txtCustomField2.Text = connection.Root.TreeViewCustomField2ColumnLabel;
            txtCustomField3.Text = connection.Root.TreeViewCustomField3ColumnLabel;
        }

        #endregion
    }
}
