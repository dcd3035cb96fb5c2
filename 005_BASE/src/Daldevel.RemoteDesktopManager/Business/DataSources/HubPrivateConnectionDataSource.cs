/*
 * Presents the signed-in user's private vault on Hub as its own connection data source. It reuses
 * a parent HubConnectionDataSource for type information, login state, password and sensitive-value
 * resolution, and ApiException handling. Its own work is finding the user's vault ID lazily and
 * scoping connection reads, saves and deletes to that vault. Sub data sources are the Hub ones,
 * except security, which is HubPrivateSecuritySubDataSource. Reading RepositoryID or UserVaultId
 * may log in and query Hub the first time.
 */
using System;
using System.Linq;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Managers;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPrivateConnectionDataSource : BaseConnectionDataSource, IHubApiExceptionHandler
    {
        /// <summary>
        /// Almost every member delegates to this parent, so login and session state are shared with
        /// it.
        /// </summary>
        private readonly HubConnectionDataSource parent;
        /// <summary>
        /// Returned by ID only when parent is null. When a parent exists, setting ID stores a value
        /// the getter ignores.
        /// </summary>
        private Guid internalID;
        /// <summary>
        /// Guid.Empty means "not fetched yet". Once set, the value is cached for this object's
        /// lifetime; nothing in this class resets it.
        /// </summary>
        private Guid lazyUserVaultId;

        public HubPrivateConnectionDataSource(HubConnectionDataSource parent)
        {
            this.parent = parent;
        }

        public override DataSourceCategory DataSourceCategory => parent.DataSourceCategory;

        public override DataSourceType DataSourceType => parent.DataSourceType;

        public override DataSourceUsage DataSourceUsage => parent.DataSourceUsage;

        public override bool ForceSecureFieldsWhenAvailable => parent.ForceSecureFieldsWhenAvailable;

        public override Guid ID
        {
            get => parent?.ID ?? internalID;
            set => internalID = value;
        }

        /// <summary>
        /// Setting this flag sets the parent's flag, so both data sources report the same login
        /// state.
        /// </summary>
        public override bool IsLogged { get => parent.IsLogged; set => parent.IsLogged = value; }

        public override bool MustResolveSensitiveProperties => parent.MustResolveSensitiveProperties;

        /// <summary>
        /// The vault ID as a string; reading it can trigger the lazy vault lookup below.
        /// </summary>
        public override string RepositoryID => UserVaultId.ToString();

        public override string SvgName => parent.SvgName;

        public override string TypeName => parent.TypeName;

        public Guid UserVaultId
        {
            get
            {
                // If Hub returned Guid.Empty as VaultId, the lookup would be repeated on every
                // access.
                if (Guid.Empty.Equals(lazyUserVaultId))
                {
                    // Logs in through the parent before asking Hub who the authenticated user is.
                    if(!IsLogged) { Login(); }
                    var authenticatedUser = DaldevelHubDataSourceManager.GetAuthenticatedUser(parent.ID);
                    lazyUserVaultId = authenticatedUser.VaultId;
                }

                return lazyUserVaultId;
            }
        }

        public override bool DeleteConnection(Connection connection)
        {
            // The vault is always the user's vault, whatever RepositoryID the connection carries.
            try { return DaldevelHubDataSourceManager.DeleteConnection(parent.ID, UserVaultId, connection.ID); }
            catch (ApiException e) { HandleApiException(e); }
            return false;
        }

        public override Connection[] GetConnections()
        {
            // An explicit login comes first; UserVaultId would also log in on first use.
            if (!IsLogged) { Login(); }

            // Shared templates are excluded, so only entries whose SharedTemplate is false are
            // listed.
            try { return DaldevelHubDataSourceManager.GetConnections(parent.ID, UserVaultId).Where(c => c.SharedTemplate == false).ToArray(); }
            catch (ApiException e) { HandleApiException(e); }
            // Null after a handled ApiException.
            return null;
        }

        public void HandleApiException(ApiException e)
        {
            // Public so sub data sources find it through IHubApiExceptionHandler on Parent and
            // reach the parent's handling.
            parent.HandleApiException(e);
        }

        public override bool HasSecurityChanged()
        {
            // Always true, so callers always treat security and session as changed for this data
            // source.
            return true;
        }

        public override bool HasSessionChanged()
        {
            return true;
        }

        public override void Login()
        {
            parent.Login();
        }

        public override string ResolvePassword(string password)
        {
            return parent.ResolvePassword(password);
        }

        public override void ResolvePasswords(Connection connection)
        {
            parent.ResolvePasswords(connection);
        }

        public override void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
            parent.ResolvePasswords(connection, attachmentItem);
        }

        public override string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return parent.ResolveSensitiveOrPassword(connection, value);
        }

        public override string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            return parent.ResolveSensitiveOrPassword(connection, passwordHistory);
        }

        public override void ResolveSensitives(Connection connection)
        {
            parent.ResolveSensitives(connection);
        }

        public override bool? SaveConnection(Connection connection)
        {
            try { return DaldevelHubDataSourceManager.SaveConnection(parent.ID, UserVaultId, connection); }
            catch (ApiException e) { parent.HandleApiException(e); }
            // On a handled error the result is false, not null.
            return false;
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
            // The private security variant marks the current user as administrator, unlike the
            // shared one.
            return new HubPrivateSecuritySubDataSource();
        }
    }
}
