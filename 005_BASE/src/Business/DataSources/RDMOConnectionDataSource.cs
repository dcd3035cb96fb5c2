/*
 * Connects to a database of the online service. The account signs in through an API client created
 * on first use, and entries are listed, saved and deleted by the chosen database id, each carried
 * as the XML of one entry. Each data operation and GetDataSources first calls EnsureLogged, which
 * signs in only when the client is not signed in and then reports whether it is. GetDataSources
 * lists the account's databases for picking one, and Assign copies the service-specific settings
 * onto another instance.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// An online database of the vendor's online service: the account signs in through the cloud sign-in and the
    /// entries of the chosen database are read and written through the service's API, one XML document per entry.
    /// </summary>
    [Serializable]
    public class RDMOConnectionDataSource : BaseConnectionDataSource
    {
        private RDMOWebApiClient client;

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Server;

        [DefaultValue("")]
        public string DataSourceID { get; set; } = string.Empty;

        [DefaultValue("")]
        public string DataSourceName { get; set; } = string.Empty;

        public override DataSourceType DataSourceType => DataSourceType.RDMO;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Online;

        [DefaultValue("")]
        public string FileName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Server { get; set; } = string.Empty;

        public RDMOSubscriptionType SubscriptionType { get; set; }

        public override string SvgName => "RDMO";

        public override string TypeName => "Online Database";

        [DefaultValue("")]
        public string UserName { get; set; } = string.Empty;

        public override string Description => this.UserName + ": " + this.DataSourceName;

        /// <summary>
        /// The client is built on the first read with the user name of that moment. Later sign-ins
        /// pass the current UserName to Login.
        /// </summary>
        [XmlIgnore]
        private RDMOWebApiClient Client => this.client ?? (this.client = new RDMOWebApiClient(this) { InitialUserName = this.UserName });

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is RDMOConnectionDataSource online)
            {
                online.DataSourceID = this.DataSourceID;
                online.DataSourceName = this.DataSourceName;
                online.FileName = this.FileName;
                online.Server = this.Server;
                online.SubscriptionType = this.SubscriptionType;
                online.UserName = this.UserName;
            }
        }

        public override bool DeleteConnection(Connection connection)
        {
            // Returns false without calling the service when there is no entry or sign-in fails.
            // Once the call has been made, it returns true.
            if (connection == null || !this.EnsureLogged())
            {
                return false;
            }

            this.Client.WebClient.DeleteConnection(this.DataSourceID, connection.ID);
            return true;
        }

        /// <summary>Signs the account in (a browser window when needed); UserCancelled tells when the user gave up.</summary>
        public void DoLogin()
        {
            // The header from the sign-in is kept before the state is read back. The cancel flag
            // and signed-in state are then copied from the client onto this data source.
            RDMOLoginEntity login = this.Client.Login(this.UserName, null, this.AlwaysAskForPassword, "RDM");
            this.Client.PersistHeader(login);
            this.UserCancelled = this.Client.UserCanceled;
            this.IsLogged = this.Client.IsLogged;
        }

        public override Connection[] GetConnections()
        {
            if (!this.EnsureLogged())
            {
                return new Connection[0];
            }

            // Each entry's XML is turned back into an entry, and entries that come back null are
            // left out.
            return this.Client.WebClient.GetConnections(this.DataSourceID)
                .Select(entry => SerializationManager.LoadObjectFromString<Connection>(entry.Data, true))
                .Where(c => c != null)
                .ToArray();
        }

        /// <summary>The online databases of the account on that server, as a table (id, name, description, subscription).</summary>
        public DataTable GetDataSources(string server, string userName)
        {
            // Server and user name are stored on this data source before signing in, so they stay
            // set even when sign-in fails and null is returned.
            this.Server = server;
            this.UserName = userName;
            if (!this.EnsureLogged())
            {
                return null;
            }

            var table = new DataTable("DataSources");
            table.Columns.Add("DataSourceID");
            table.Columns.Add("DataSourceName");
            table.Columns.Add("DataSourceDescription");
            table.Columns.Add("DataSourceSubscriptionType");
            foreach (RDMODataSourceInfo info in this.Client.WebClient.GetDataSources())
            {
                table.Rows.Add(info.DataSourceID, info.DataSourceName, info.DataSourceDescription, info.DataSourceSubscriptionType);
            }

            return table;
        }

        public override bool? SaveConnection(Connection connection)
        {
            // Null, not false, means nothing was sent: there was no entry, the source is
            // read-only, or sign-in failed.
            if (connection == null || IsReadOnly || !this.EnsureLogged())
            {
                return null;
            }

            this.Client.WebClient.SaveConnection(this.DataSourceID, new RDMOEntryData { ID = connection.ID, Data = SerializationManager.SaveObjectToString(connection) });
            return true;
        }

        public override string ToString()
        {
            // The local name wins; without one, the online database's name is shown.
            return string.IsNullOrEmpty(this.Name) ? this.DataSourceName : this.Name;
        }

        private bool EnsureLogged()
        {
            // Sign-in is tried at most once per call, and the result is the client's state after
            // that try.
            if (!this.Client.IsLogged)
            {
                this.DoLogin();
            }

            return this.Client.IsLogged;
        }
    }
}
