/*
 * Serves data entry type descriptors from DataEntryConnectionTypeManager and records how entries'
 * secrets are used. Each Touch and Supplied method picks a resource message and passes it to Log.
 * Log writes the message through LogManager as an entry-accessed record and ignores a null entry.
 * TouchCredentialUsed is the only method that builds its message from a second entry.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The data entry types (see <see cref="DataEntryConnectionTypeManager"/>) and the log of what is done with the
    /// secrets of credential entries: copied, supplied to the browser extension, used to open a session.
    /// </summary>
    public class DataEntryConnectionTypeService : IDataEntryConnectionTypeService
    {
        public string ServiceName => nameof(DataEntryConnectionTypeService);

        public DataEntryConnectionTypeDescriptor[] Descriptors => DataEntryConnectionTypeManager.Descriptors;

        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => this.Descriptors;

        public DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        public void SuppliedLoginCredentials(Connection connection, OpenSessionComment comment)
        {
            // The optional comment is passed through unchanged, so a session comment given by the
            // caller is stored with the record.
            Log(connection, BusinessResources.ConnectionLogMessage_CredentialsSuppliedToBrowser, comment);
        }

        public void TouchCopyDomain(Connection connection, OpenSessionComment comment)
        {
            Log(connection, BusinessResources.ConnectionLogMessage_DomainCopied, comment);
        }

        public void TouchCopyPassword(Connection connection, OpenSessionComment comment)
        {
            Log(connection, BusinessResources.ConnectionLogMessage_PasswordCopied, comment);
        }

        public void TouchCopyUserName(Connection connection, OpenSessionComment comment)
        {
            Log(connection, BusinessResources.ConnectionLogMessage_UserNameCopied, comment);
        }

        /// <summary>Records in the log of the credential entry that an entry (the owner) used it.</summary>
        public void TouchCredentialUsed(Connection credential, Connection owner, CredentialRepositoryDestination destination)
        {
            // Nothing is logged when either entry is missing or when an entry uses itself as its
            // credential, so an entry holding its own credentials adds no extra record.
            if (credential == null || owner == null || credential.ID == owner.ID)
            {
                return;
            }

            // The owner is named by NameExpanded inside the resource format, and the record is
            // written to the credential entry's log, not to the owner's.
            Log(credential, string.Format(BusinessResources.ConnectionLogMessage_CredentialsUsedByX, owner.NameExpanded), null);
        }

        public void TouchLoginCredentials(Connection connection)
        {
            // Web logins carry no comment, unlike the copy and supply actions.
            Log(connection, BusinessResources.ConnectionLogMessage_CredentialsUsedForWebLogin, null);
        }

        private static void Log(Connection connection, string message, OpenSessionComment comment)
        {
            if (connection != null)
            {
                // Every message is written with the EntryAccessed kind, whichever action produced
                // it.
                LogManager.LogConnectionViewed(connection, message, comment, ConnectionLogMessage.EntryAccessed);
            }
        }
    }
}
