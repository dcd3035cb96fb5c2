/*
 * Edits the database settings of a group connection: a data source combo, a data provider combo
 * and a connection string entry, all built from a Gtk builder layout. The constructor fills the
 * widgets from the connection's GroupDetails. Save writes the widget values back to that same
 * GroupDetails object. A toggle handler shows or hides the connection string and swaps its icon to
 * match.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Client.Translations;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.GroupDatabaseConnectionTypeDescriptor))]
    public class DatabaseGroupSettings : Gtk.Grid, ISettingPage
    {
        private readonly Connection conn;
        [Builder.Object]
        private readonly ComboBox cbDataSource;
        [Builder.Object]
        private readonly ComboBox cbDataProvider;
        [Builder.Object]
        private readonly Entry txtConnectionString;
        [Builder.Object]
        private readonly Image imgShowConnectionString;

        public DatabaseGroupSettings(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DatabaseGroupSettings"))
        {

        }

        /// <summary>
        /// Wraps the builder's MainWidget as this Grid. Autoconnect must run first because it fills
        /// the [Builder.Object] fields that every later line uses.
        /// </summary>
        private DatabaseGroupSettings(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            conn = connection;
            this.imgShowConnectionString.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
            this.LoadSettings(connection);

        }     

        public bool Save()
        {
            // With no active item, the stored DataSourceType is left as it was. Column 1 of the
            // combo model holds the enum value itself, which is cast back here.
            if (this.cbDataSource.GetActiveIter(out TreeIter cursorDataSource))
            {
                conn.GroupDetails.DataSourceType = (ConnectionStringDataSourceType)this.cbDataSource.Model.GetValue(cursorDataSource, 1);
            }

            // Same rule as the data source: no active provider item leaves DataProviderType
            // unchanged.
            if (this.cbDataProvider.GetActiveIter(out TreeIter cursorDataProvider))
            {
                conn.GroupDetails.DataProviderType = (ConnectionStringDataProviderType)this.cbDataProvider.Model.GetValue(cursorDataProvider, 1);
            }

            conn.GroupDetails.ConnectionString = this.txtConnectionString.Text;
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            // The predicate marks the item equal to the stored value as the one selected when the
            // combo is filled.
            EnumHelper.PopulateLocalized<ConnectionStringDataSourceType>(this.cbDataSource, value => value == connection.GroupDetails.DataSourceType, null);
            EnumHelper.PopulateLocalized<ConnectionStringDataProviderType>(this.cbDataProvider, value => value == connection.GroupDetails.DataProviderType, null);
            this.txtConnectionString.Text = connection.GroupDetails.ConnectionString;
        }

        private void ToggleConnectionStringVisibility(object sender, EventArgs args)
        {
            // Each click flips the entry between hidden and shown text and switches the icon with
            // it: the view icon while the text is hidden, the lock icon while it is shown.
            if (txtConnectionString.Visibility)
            {
                imgShowConnectionString.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
                this.txtConnectionString.Visibility = false;
            }
            else
            {
                imgShowConnectionString.Pixbuf = (Pixbuf)ImageResources.RibbonLockSmall;
                this.txtConnectionString.Visibility = true;
            }
        }


    }

}
