using System;
using System.IO;
using System.Reflection;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionAdvancedSettingsView : Box, ISettingPage
    {
#pragma warning disable CS0169
#pragma warning disable CS0649
        [Builder.Object] private readonly Entry txtDatabaseID;
        [Builder.Object] private readonly Entry txtDataSourceID;
        [Builder.Object] private readonly Entry txtSessionID;
        [Builder.Object] private readonly Entry txtCommandLine;
        [Builder.Object] private readonly ComboBox cbAllowMultipleConnection;
        [Builder.Object] private readonly ComboBox cbUsernameFormat;
        [Builder.Object] private readonly Image imgTip;
        [Builder.Object] private readonly Image imgCopy;
#pragma warning restore CS0649
#pragma warning restore CS0169

        private readonly Connection conn;

        public ConnectionAdvancedSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionAdvancedSettingsView"))
        {
            // This runs only after the chained constructor has finished, so that constructor has
            // to use its connection parameter; conn is set here for Save and the click handlers.
            conn = connection;
        }

        private ConnectionAdvancedSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            imgTip.Pixbuf = ImageResources.SectionInformationSmall;
            imgCopy.Pixbuf = ImageResources.RibbonCopySmall;
            txtDataSourceID.Text = ConnectionManager.DataSource.ID.ToString();
            txtDatabaseID.Text = DataSourceService.DBID;
            txtSessionID.Text = connection.ID.ToString();


            // GetEntryAssembly can return null; in that case the command-line field keeps whatever
            // the layout gave it.
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                var location = new FileInfo(entryAssembly.Location).Directory;
                var bundle = location;
                // Walks up from the assembly's folder to the nearest ancestor whose name ends in
                // .app, ignoring case. For a layout like X.app/Contents/MacOS this stops at X.app;
                // if no such folder exists, the assembly's own folder is used instead.
                while (bundle != null && !bundle.Name.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
                {
                    bundle = bundle.Parent;
                }
                if (bundle != null)
                {
                    location = bundle;
                }
                if (location != null)
                {
                    var value = location.ToString();
                    // The quoted target is the bundle or folder path, and the link carries the
                    // data source ID and this connection's ID.
                    txtCommandLine.Text = $"open -a \"{value}\" \"rdm://open?DataSource={ConnectionManager.DataSource.ID}&Session={connection.ID.ToString()}\"";
                }
            }

            EnumHelper.PopulateLocalized<DefaultBoolean>(cbAllowMultipleConnection, value => value == connection.MetaInformation.AllowMultipleConnections);
            EnumHelper.PopulateLocalized<ConnectionUserNameFormat>(cbUsernameFormat, value => value == connection.UserNameFormat);
        }

        public bool Save()
        {
            TreeIter iter;

            // Column 1 of each combo model holds the enum value. With no active row, the
            // connection's existing value is left unchanged.
            if (cbAllowMultipleConnection.GetActiveIter(out iter))
            {
                conn.MetaInformation.AllowMultipleConnections = (DefaultBoolean)cbAllowMultipleConnection.Model.GetValue(iter, 1);
            }

            if (cbUsernameFormat.GetActiveIter(out iter))
            {
                conn.UserNameFormat = (ConnectionUserNameFormat)cbUsernameFormat.Model.GetValue(iter, 1);
            }

            return true;
        }

        private void OnBtnCommandLineClick(object sender, EventArgs args)
        {
            ClipboardManager.SetText(txtCommandLine.Text);
            UIManager.ShowMessage(MsgResources.CommandLineCopiedToClipboard + "\n" + txtCommandLine.Text);
        }

        private void OnBtnCreateDesktopAliasClicked(object sender, EventArgs args)
        {
        }

        private void OnBtnCreateWebUrlClicked(object sender, EventArgs args)
        {
            // The link comes from ProtocolHandlerManager rather than from the command-line field.
            // The message appends it directly after the resource text, with no separator.
            var link = ProtocolHandlerManager.GenerateOpenUri(conn);
            ClipboardManager.SetText(link);
            UIManager.ShowMessage(MsgResources.CopyWebProtocolHandler + link);
        }

    }
}
