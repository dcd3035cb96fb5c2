/*
 * Connects the application to a Hub server as a data source. It signs in through a
 * HubWebAuthentication built in the constructor and settles which vault (repository) to work in.
 * Entry, template and password operations are then handed to DaldevelHubDataSourceManager, keyed
 * by this data source's ID. Every such call sits in a try that sends a Hub ApiException to
 * HandleApiException, which logs off on 401 and otherwise shows the error; the caller then gets
 * null, false or its own input back. The class also creates the Hub sub data sources, such as
 * HubAttachmentSubDataSource, which forward their API errors to a parent of this interface type.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using Daldevel.Hub.Clients;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.RemoteDesktopManager.RDMOProxy;
    using Daldevel.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Serialization;

#region Serializer

    [Serializable]
    [XmlSerializerAssemblyAttribute("RemoteDesktopManager.Core.XmlSerializers")]
    public class HubConnectionDataSource : BaseConnectionDataSource, ICloudDataSource, IHubApiExceptionHandler
    {
        public const string DefaultServer          = "https://cloud.vendor.example";

        public bool IsDefaultDaldevelOnlineCredentialsSupported => true;

        /// <summary>
        /// Defaults are an auto refresh interval of 600, prompting for the master key password,
        /// default online credentials on, and an authentication helper tied back to this instance.
        /// </summary>
        public HubConnectionDataSource()
            : base()
        {
            AutoRefreshInterval = 600;
            PromptForMasterKeyPassword = true;
            UseDefaultDaldevelOnlineCredentials = this.IsDefaultDaldevelOnlineCredentialsSupported;
            WebAuthentication = new HubWebAuthentication(this);
        }

        public override bool AllowCustomImageDefaultValue => false;

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Advanced;

        public override DataSourceType DataSourceType => DataSourceType.Hub;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Online;

        public override bool ForceSecureFieldsWhenAvailable => true;

        public string HubHost { get; set; }

        public override bool IsAdvancedDataSource => true;

        public override bool IsCustomOffline => true;

        public override bool IsCustomOfflineModeAvailable => true;

        public override bool IsDataSourceSettingsSupported => false;

        [XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; private set; }

        public override bool MustResolveSensitiveProperties => true;

        [DefaultValue(true)]
        public bool PromptForMasterKeyPassword { get; set; }

        public bool RequiresCloudAuthentication => false;

        public string SafeMasterKeyPassword { get; set; }

        public string Server => DefaultServer;

        public override bool SupportBackup => false;

        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportLogOff => true;

        public override bool SupportOfflineMode => false;

        public override bool SupportReports => false;

        public override string SvgName => SvgNames.Hub;

        public override string TypeName => BusinessResources.DataSourceType_Hub;

        [DefaultValue(true)]
        public bool UseDefaultDaldevelOnlineCredentials { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Excluded from XML serialization, so a deserialized instance gets a fresh helper from the
        /// parameterless constructor.
        /// </summary>
        [XmlIgnore]
        public HubWebAuthentication WebAuthentication { get; private set; }

        /// <summary>
        /// After the base assignment, copies the credential choice, user name, host and
        /// AlwaysAskForPassword from this instance onto the argument; when the argument is another
        /// data source type, only the base part runs.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (!(dataSource is HubConnectionDataSource datasource)) { return; }

            datasource.UseDefaultDaldevelOnlineCredentials = this.UseDefaultDaldevelOnlineCredentials;
            datasource.UserName                               = this.UserName;
            datasource.HubHost                                = this.HubHost;
            datasource.AlwaysAskForPassword                   = this.AlwaysAskForPassword;
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            this.UserName = string.Empty;
        }

        public override BaseConnectionDataSource CreatePrivateVaultDataSource()
        {
            return new HubPrivateConnectionDataSource(this);
        }

        /// <summary>
        /// A shared template is first removed as a template; only if that returns false is it tried
        /// as an ordinary entry in its vault.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            try
            {
                Guid repositoryDataSourceID = Guid.Parse(connection.RepositoryID);

                if (connection.SharedTemplate)
                {
                    return DaldevelHubDataSourceManager.DeleteTemplate(this.ID, connection.ID)
                           || DaldevelHubDataSourceManager.DeleteConnection(this.ID, repositoryDataSourceID, connection.ID);
                }

                return DaldevelHubDataSourceManager.DeleteConnection(this.ID, repositoryDataSourceID, connection.ID);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);

                return false;
            }
        }

        /// <summary>
        /// Turning the password off also forgets any saved master key password and goes back to
        /// prompting for it.
        /// </summary>
        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            this.PromptForMasterKeyPassword = true;
            this.SafeMasterKeyPassword      = string.Empty;
        }

        /// <summary>
        /// Returns null when no vault can be settled or on an API error, a single placeholder root
        /// when the vault is the None repository, and otherwise the entries of the chosen vault.
        /// </summary>
        public override Connection[] GetConnections()
        {
            // Signs in first if needed, and fills an empty repository cache so the lookup below
            // has data.
            if (!this.IsLogged)
            {
                this.Login();
            }

            if (RepositoryManager.Repositories.Length == 0)
            {
                RepositoryManager.Refresh(true);
            }

            try
            {
                // An empty or default RepositoryID is replaced by the server's default vault ID,
                // which can become null if the server reports none.
                if (IsDefaultRepository(this.RepositoryID))
                {
                    this.RepositoryID = DaldevelHubDataSourceManager.GetDefaultRepository(this.ID)?.ID.ToString();
                }

                // The cache is searched by GUID first, with the server default as the fallback,
                // e.g. a RepositoryID not present in the cache ends up on the default vault.
                this.Repository = RepositoryManager.Repositories.FirstOrDefault(r => r.ID == this.RepositoryID.ToGuid()) ?? DaldevelHubDataSourceManager.GetDefaultRepository(this.ID);

                // With no vault found, the only way forward is a refreshed cache holding just the
                // None repository; anything else, or no repository support, returns null.
                if (this.Repository == null)
                {
                    if (!Security.IsRepositorySupported)
                    {
                        return null;
                    }

                    RepositoryManager.Refresh(true);
                    RepositoryEntity[] repositories = RepositoryManager.Repositories;
                    if (repositories.Length == 1 && repositories[0].ID == RepositoryManager.NoneRepositoryID)
                    {
                        this.Repository = RepositoryManager.GetNoneRepository();
                    }
                    else
                    {
                        return null;
                    }
                }

                // Written back so later calls start from the vault actually used.
                this.RepositoryID = this.Repository.ID.ToString();

                // For the None repository the server is not asked; a single root connection
                // created locally is returned.
                if (string.Equals(this.RepositoryID, RepositoryManager.NoneRepositoryID.ToString()))
                {
                    return new[] { RootConnectionManager.CreateNoneRootConnection() };
                }

                ProfileManager.LogDebug("Hub Data Source - Getting connections from vault " + this.Repository.Name);

                UIManager.ShowWaitProgress(MsgResources.Loading);

                return DaldevelHubDataSourceManager.GetConnections(this.ID, this.Repository.ID);

            }
            catch (ApiException e)
            {
                this.HandleApiException(e);

                return null;
            }
            finally
            {
                // Runs on every exit from the try, including the early null returns made before
                // the wait indicator was shown.
                UIManager.HideWaitProgress();
            }
        }

        /// <summary>
        /// Reads stop at the first ApiException and the remaining values keep their empty defaults,
        /// e.g. a failure on the first call leaves authenticatedUser null, which turns
        /// ManageEntryTemplates into Deny.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!IsLogged)
            {
                Login();
            }

            SystemSettings systemSettings = new SystemSettings();
            IEnumerable<PasswordConfiguration> passwordConfigurations = new List<PasswordConfiguration>();
            AuthenticatedUser authenticatedUser = null;

            try
            {
                authenticatedUser = DaldevelHubDataSourceManager.GetAuthenticatedUser(ID);
                systemSettings = DaldevelHubDataSourceManager.GetSystemSettings(ID);
                passwordConfigurations = DaldevelHubDataSourceManager.GetPasswordTemplates(ID);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);
            }

            DataSourceSettings dataSourceSettings = new DataSourceSettings();
            dataSourceSettings.DBID                       = systemSettings.Id.ToString();
            dataSourceSettings.PasswordConfigurationTemplates         = passwordConfigurations.ToList();
            // A missing template ID gives a null default template rather than an empty string.
            dataSourceSettings.DefaultPasswordTemplate    = systemSettings.PasswordTemplateId.HasValue ? systemSettings.PasswordTemplateId.Value.ToString() : null;
            dataSourceSettings.PasswordComplexityUsage    = GetPasswordComplexityUsage(systemSettings);
            dataSourceSettings.AllowOfflineMode           = false;
            // ManageEntryTemplates is the only permission reported, allowed only when the user was
            // read and holds that system permission.
            dataSourceSettings.Permissions                = new DataSourcePermission[]
            {
                new DataSourcePermission() { Right = SecurityRoleDataSourceRight.ManageEntryTemplates, Override = (authenticatedUser != null && authenticatedUser.SystemPermission.ManageEntryTemplates ? SecurityRoleOverride.Allow : SecurityRoleOverride.Deny) }
            };
            return dataSourceSettings;
        }

        /// <summary>
        /// A 401 means the session is gone, so it logs off but keeps the stored credentials
        /// (Logoff(false)) and shows nothing; every other status is shown to the user with the
        /// exception message.
        /// </summary>
        public void HandleApiException(ApiException e)
        {
            if (e.StatusCode == 401) // Unauthorized
            {
                this.Logoff(false);

                return;
            }

            UIManager.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, e.Message));
        }

        /// <summary>
        /// This and HasSessionChanged always return true, so any check of them sees security and
        /// session as changed.
        /// </summary>
        public override bool HasSecurityChanged()
        {
            return true;
        }

        public override bool HasSessionChanged()
        {
            return true;
        }

        /// <summary>
        /// Does nothing once signed in; otherwise the sign-in is left entirely to
        /// WebAuthentication.
        /// </summary>
        public override void Login()
        {
            if (this.IsLogged)
            {
                return;
            }

            WebAuthentication.Login();
        }

        /// <summary>
        /// Clears IsLogged before the web authentication logs off, so the next GetConnections or
        /// GetDataSourceSettings call signs in again.
        /// </summary>
        public override void Logoff(bool resetCredentials = true)
        {
            base.Logoff(resetCredentials);
            this.IsLogged = false;
            WebAuthentication.Logoff();
        }

        /// <summary>
        /// On an API error the input string is returned unchanged, so callers get the unresolved
        /// value rather than null.
        /// </summary>
        public override string ResolvePassword(string password)
        {
            ProfileManager.LogDebug("Hub Data Source - Resolving password from string");

            try
            {
                return DaldevelHubDataSourceManager.ResolvePassword(this.ID, password);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);

                return password;
            }
        }

        /// <summary>
        /// The connection is handed to the manager as is; on an API error nothing is resolved and
        /// the method returns normally, as do the attachment and sensitives variants below.
        /// </summary>
        public override void ResolvePasswords(Connection connection)
        {
            ProfileManager.LogDebug("Hub Data Source - Resolving password for connection " + connection.Name);

            try
            {
                DaldevelHubDataSourceManager.ResolvePasswords(this.ID, connection);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);
            }
        }

        public override void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
            ProfileManager.LogDebug("Hub Data Source - Resolving password for attachment " + attachmentItem.Title);

            try
            {
                DaldevelHubDataSourceManager.ResolvePasswords(this.ID, connection, attachmentItem);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);
            }
        }

        /// <summary>
        /// As with ResolvePassword, an API error returns the value that was passed in.
        /// </summary>
        public override string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            try
            {
                return DaldevelHubDataSourceManager.ResolveSensitiveOrPassword(this.ID, connection, value);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);

                return value;
            }
        }

        /// <summary>
        /// The history item's ItemID is read as an integer index, e.g. "2" becomes 2, and sent with
        /// the stored password; on an API error the stored password is returned as is.
        /// </summary>
        public override string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            try
            {
                int passwordHistoryIndex = int.Parse(passwordHistory.ItemID);
                return DaldevelHubDataSourceManager.ResolveSensitiveOrPassword(this.ID, connection, passwordHistory.Password, passwordHistoryIndex);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);

                return passwordHistory.Password;
            }
        }

        public override void ResolveSensitives(Connection connection)
        {
            ProfileManager.LogDebug("Hub Data Source - Resolving sensitives for connection " + connection.Name);

            try
            {
                DaldevelHubDataSourceManager.ResolveSensitives(this.ID, connection);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);
            }
        }

        /// <summary>
        /// Entries in the None repository are refused with false before any server call. Shared
        /// templates are saved through SaveTemplate, which takes no vault, while ordinary entries
        /// are saved into their own vault.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            ProfileManager.LogDebug("Hub Data Source - Saving connection " + connection.Name);

            try
            {
                Guid repositoryDataSourceID = Guid.Parse(connection.RepositoryID);

                if (repositoryDataSourceID == RepositoryManager.NoneRepositoryID)
                {
                    return false;
                }

                return connection.SharedTemplate ? DaldevelHubDataSourceManager.SaveTemplate(this.ID, connection)
                                                 : DaldevelHubDataSourceManager.SaveConnection(this.ID, repositoryDataSourceID, connection);
            }
            catch (ApiException e)
            {
                this.HandleApiException(e);

                return false;
            }
        }

        /// <summary>
        /// True for a null, empty or default-ID string; GetConnections swaps such a value for the
        /// server's default vault.
        /// </summary>
        private static bool IsDefaultRepository(string repositoryID)
        {
            return string.IsNullOrEmpty(repositoryID) || repositoryID == RepositoryManager.DefaultRepositoryIDString;
        }

        private static string Key()
        {
            return "{00000000-0000-0000-0000-000000000000}";
        }

        /// <summary>
        /// Required and WarnOnly map to their matching usage; any other enforcement value gives
        /// Undefined.
        /// </summary>
        private PasswordComplexityUsage GetPasswordComplexityUsage(SystemSettings systemSettings)
        {
            switch (systemSettings.PasswordTemplateEnforcement)
            {
                case PasswordTemplateEnforcement.Required: return PasswordComplexityUsage.Required;
                case PasswordTemplateEnforcement.WarnOnly: return PasswordComplexityUsage.WarnOnly;    
            }

            return PasswordComplexityUsage.Undefined;
        }

        #region Sub Data Source
        /// <summary>
        /// Each override in this region supplies the Hub variant of one kind of sub data source.
        /// </summary>
        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new HubLogSubDataSource();
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new HubAttachmentSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HubHandbookSubDataSource();
        }

        protected override MRUSubDataSource CreateMRUSubDataSource()
        {
            return new HubMRUSubDataSource();
        }


        protected override PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new HubPasswordHistorySubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new HubSecuritySubDataSource();
        }
        #endregion
    }
#endregion
}
