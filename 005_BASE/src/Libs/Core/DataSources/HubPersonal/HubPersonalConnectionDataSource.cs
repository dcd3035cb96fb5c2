/*
 * Data source backed by a remote Hub Personal service. It handles login through its
 * HubPersonalWebAuthentication instance and routes connection, password, sensitive-field, favorite
 * and sub-data-source work to DaldevelHubPersonalDataSourceManager by its ID. GetConnections and
 * GetDataSourceSettings log in first when needed. Most API failures go through HandleApiException:
 * a 401 logs off while keeping credentials, and any other failure shows an error message. The
 * Create* overrides supply the Hub Personal sub data sources for logs, attachments, recently used
 * items, password history and security.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business;
using System.Xml.Serialization;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalConnectionDataSource : BaseConnectionDataSource, ICloudDataSource
    {
        public const string DefaultServer = "https://hub.example";

        string server = null;

        public HubPersonalConnectionDataSource()
        {
            AutoRefreshInterval = 600;
            // Each data source gets its own authentication object, created with a reference to it.
            // It is XmlIgnore, so it is rebuilt by this constructor rather than read from XML.
            WebAuthentication = new HubPersonalWebAuthentication(this);
        }

        public override bool AllowCustomImageDefaultValue => false;
        
        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Default;

        public override DataSourceType DataSourceType => DataSourceType.HubPersonal;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Default;

        public override bool ForceSecureFieldsWhenAvailable => true;

        public override bool MustResolveSensitiveProperties => true;

        public bool RequiresCloudAuthentication => false;

        /// <summary>
        /// A null or empty backing value falls back to DefaultServer, so the getter never returns
        /// empty.
        /// </summary>
        public string Server
        {
            get
            {
                if (string.IsNullOrEmpty(server))
                    return DefaultServer;

                return server;
            }
            set
            {
                server = value;
            }
        }

        public override bool SupportLogOff => true;
        public override bool SupportMasterKey => false;
        public override bool SupportOfflineMode => false;
        public override bool SupportReports => false;

        public override bool SupportRoamingSettings => true;

        public override string SvgName => SvgNames.HubPersonal;

        public override string TypeName => BusinessResources.DataSourceType_HubPersonal;

        public string UserName { get; set; }
        
        [XmlIgnore]
        public HubPersonalWebAuthentication WebAuthentication { get; private set; }

        /// <summary>
        /// After base.Assign, UserName and Server are copied from this instance onto the argument.
        /// An argument of another type gets only the base assignment.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            HubPersonalConnectionDataSource obj = dataSource as HubPersonalConnectionDataSource;

            if (obj == null) 
                return;

            obj.UserName = UserName;
            obj.Server = Server;
        }

        public override bool DeleteConnection(Connection connection)
        {
            return DaldevelHubPersonalDataSourceManager.SafeDelete(ID, connection.ID);
        }

        public override Connection[] GetConnections()
        {
            if (!IsLogged)
            {
                Login();
            }

            try
            {
                ProfileManager.LogDebug("Hub Personal Data Source - Getting connections", ProfilerLevel.Debug);
                return DaldevelHubPersonalDataSourceManager.GetConnections(ID);
            }
            catch (HubPersonalApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!IsLogged)
            {
                Login();
            }

            return new DataSourceSettings()
            {
                DBID = WebAuthentication.AuthenticatedUserId,
                AllowShortcuts = false,
                AllowSubConnection = DefaultBoolean.True,
                AllowAttachments = true,
            };
        }

        public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            // Only favorites are kept as roaming settings, and every other setting type returns
            // null.
            if (settingType == UserRoamingSettingType.Favorites)
            {
                return DaldevelHubPersonalDataSourceManager.GetFavoritesAsXMLString(ID);
            }

            return null;
        }

        public void HandleApiException(HubPersonalApiException e)
        {
            // A 401 logs off with resetCredentials false, so stored credentials stay for the next
            // login.
            if (e.StatusCode == 401)
            {
                Logoff(false);
            }
            else
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, e.Message));
            }
        }

        public override void Login()
        {
            if (IsLogged)
                return;

            WebAuthentication.Login();
        }

        /// <summary>
        /// Base logoff runs first, then the logged-in flag is cleared, then the web authentication
        /// logoff.
        /// </summary>
        public override void Logoff(bool resetCredentials = true)
        {
            base.Logoff(resetCredentials);
            IsLogged = false;
            WebAuthentication.Logoff();
        }

        public override string ResolvePassword(string password)
        {
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolvePassword(ID, password);
            }
            catch (HubPersonalApiException e)
            {
                HandleApiException(e);
                return password;
            }
        }

        public override void ResolvePasswords(Connection connection)
        {
            ProfileManager.LogDebug("Hub Personal Data Source - Resolving password for connection " + connection.Name, ProfilerLevel.Debug);

            try
            {
                // Any exception from the manager is swallowed, and the connection keeps whatever
                // values it already had.
                DaldevelHubPersonalDataSourceManager.ResolvePasswords(ID, connection);
            }
            catch (Exception)
            {

            }
        }

        public override string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolveSensitiveOrPassword(ID, connection, passwordHistory.Password);
            }
            catch
            {
                return passwordHistory.Password;
            }
        }

        public override string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            ProfileManager.LogDebug("Hub Personal Data Source - Resolving sensitive for connection " + connection.Name, ProfilerLevel.Debug);

            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolveSensitiveOrPassword(ID, connection, value);
            }
            catch 
            {
                return value;
            }
        }

        public override void ResolveSensitives(Connection connection)
        {
            ProfileManager.LogDebug("Hub Personal Data Source - Resolving sensitives for connection " + connection.Name, ProfilerLevel.Debug);

            try
            {
                DaldevelHubPersonalDataSourceManager.ResolveSensitives(ID, connection);
            }
            catch (HubPersonalApiException e)
            {
                HandleApiException(e);
            }
        }

        public override bool? SaveConnection(Connection connection)
        {
            ProfileManager.LogDebug("Hub Data Source - Saving connection " + connection.Name, ProfilerLevel.Debug);

            try
            {
                return DaldevelHubPersonalDataSourceManager.SaveConnection(ID, connection);
            }
            catch (HubPersonalApiException e)
            {
                HandleApiException(e);
                return false;
            }
        }

        public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
            // Saving works the same way as reading: only favorites are sent, and other setting
            // types are ignored without a message.
            if (settingType == UserRoamingSettingType.Favorites)
            {
                DaldevelHubPersonalDataSourceManager.SaveFavorites(ID, cacheId, data);
            }
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new HubPersonalAttachmentSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new HubPersonalLogSubDataSource();
        }

        protected override MRUSubDataSource CreateMRUSubDataSource()
        {
            return new HubPersonalMRUSubDataSource();
        }

        protected override PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new HubPersonalPasswordHistorySubDataSource();
        }
        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new HubPersonalSecuritySubDataSource();
        }
    }
}
