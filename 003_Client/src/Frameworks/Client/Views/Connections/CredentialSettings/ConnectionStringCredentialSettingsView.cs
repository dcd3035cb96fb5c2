/*
 * Edits a connection's data source type, data provider type and connection string on a Gtk
 * notebook page built from a builder definition. The constructor fills the data source combo and
 * then the provider combo, which depends on the active source. LoadDataProviders rebuilds the
 * provider list whenever it runs, dropping providers that do not fit the source. Save reads both
 * combo selections and the text back into the connection's Credentials. A button toggles whether
 * the connection string is shown in clear text.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using System.Collections.Generic;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.ConnectionStringCredentialResolverConnectionTypeDescriptor))]
    public class ConnectionStringCredentialSettingsView : Gtk.Notebook, ISettingPage
    {
        [Builder.Object] private readonly ComboBox cbDataProvider;
        [Builder.Object] private readonly ComboBox cbDataSource;
        [Builder.Object] private readonly Entry txtConnectionString;
        [Builder.Object] private readonly Image imgShowPassword;

        /// <summary>
        /// Despite its name this is the Connection; the values live in its Credentials.
        /// </summary>
        private readonly Connection credentialsConnection;

        public ConnectionStringCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, Client.Helpers.BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.ConnectionStringCredentialSettingsView"))
        {
        }

        /// <summary>
        /// The data source combo must be populated before LoadDataProviders, which returns early
        /// when no source row is active. AzureCosmosDB is passed in the same argument that
        /// LoadDataProviders fills from its ban list.
        /// </summary>
        private ConnectionStringCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Client.Helpers.BuilderHelper.Translate(this);

            this.credentialsConnection = credentialsConnection;
            imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;

            cbDataSource.PopulateLocalized<ConnectionStringDataSourceType>(value => value == credentialsConnection.Credentials.DataSourceType,
                ConnectionStringDataSourceType.AzureCosmosDB);
            LoadDataProviders(this, System.EventArgs.Empty);
            txtConnectionString.Text = credentialsConnection.Credentials.ConnectionString;
        }

        /// <summary>
        /// Returns false if no source is active, leaving everything unchanged. If no provider is
        /// active it also returns false, but the data source type has already been written.
        /// </summary>
        public bool Save()
        {
            if (!cbDataSource.GetActiveIter(out var iter))
            {
                return false;
            }

            credentialsConnection.Credentials.DataSourceType = (ConnectionStringDataSourceType)cbDataSource.Model.GetValue(iter, 1);

            if (!cbDataProvider.GetActiveIter(out iter))
            {
                return false;
            }

            credentialsConnection.Credentials.DataProviderType = (ConnectionStringDataProviderType)cbDataProvider.Model.GetValue(iter, 1);
            credentialsConnection.Credentials.ConnectionString = txtConnectionString.Text;

            return true;
        }

        /// <summary>
        /// Clears the provider list and rebuilds it for the active source. Each source bans some
        /// providers and unlisted sources ban none; for example MySQL bans AzureCosmosDB and SQL.
        /// With no active source the list stays empty.
        /// </summary>
        private void LoadDataProviders(object sender, System.EventArgs args)
        {
            ((ListStore)cbDataProvider.Model).Clear();

            var banList = new List<ConnectionStringDataProviderType>();

            if (!cbDataSource.GetActiveIter(out var iter))
            {
                return;
            }

            switch ((ConnectionStringDataSourceType)cbDataSource.Model.GetValue(iter, 1))
            {
                case ConnectionStringDataSourceType.SQLServer:
                    banList.Add(ConnectionStringDataProviderType.AzureCosmosDB);
                    banList.Add(ConnectionStringDataProviderType.MySQL);
                    break;
                case ConnectionStringDataSourceType.AzureSQL:
                    banList.Add(ConnectionStringDataProviderType.AzureCosmosDB);
                    banList.Add(ConnectionStringDataProviderType.MySQL);
                    banList.Add(ConnectionStringDataProviderType.OleDB);
                    break;
                case ConnectionStringDataSourceType.MySQL:
                    banList.Add(ConnectionStringDataProviderType.AzureCosmosDB);
                    banList.Add(ConnectionStringDataProviderType.SQL);
                    break;
                case ConnectionStringDataSourceType.OleDB:
                    banList.Add(ConnectionStringDataProviderType.AzureCosmosDB);
                    banList.Add(ConnectionStringDataProviderType.MySQL);
                    banList.Add(ConnectionStringDataProviderType.SQL);
                    break;
                case ConnectionStringDataSourceType.Custom:
                    banList.Add(ConnectionStringDataProviderType.MySQL);
                    banList.Add(ConnectionStringDataProviderType.SQL);
                    banList.Add(ConnectionStringDataProviderType.OleDB);
                    break;
                default:
                    break;
            }

            // If the stored provider is banned, the predicate is true for every listed value;
            // otherwise it is true only for the stored provider.
            cbDataProvider.PopulateLocalized<ConnectionStringDataProviderType>(value => banList.Contains(credentialsConnection.Credentials.DataProviderType) || value == credentialsConnection.Credentials.DataProviderType, banList.ToArray());
        }

        /// <summary>
        /// Entry Visibility true means the text is shown in clear; the view icon appears while
        /// hidden and the lock icon while shown.
        /// </summary>
        private void TogglePasswordVisibility(object sender, System.EventArgs args)
        {
            if (txtConnectionString.Visibility)
            {
                imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
                txtConnectionString.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonLockSmall;
                txtConnectionString.Visibility = true;
            }
        }
    }
}
