using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The data entry types, and the audit of what is done with a credential entry's secrets (copied, viewed,
    /// supplied to a browser, used to open a session): each use is written to the entry's log.
    /// </summary>
    public interface IDataEntryConnectionTypeService : IBaseConnectionTypeService<DataEntryConnectionType, DataEntryConnectionTypeDescriptor>
    {
        void SuppliedLoginCredentials(Connection connection, OpenSessionComment comment);

        void TouchCopyDomain(Connection connection, OpenSessionComment comment);

        void TouchCopyPassword(Connection connection, OpenSessionComment comment);

        void TouchCopyUserName(Connection connection, OpenSessionComment comment);

        void TouchCredentialUsed(Connection credential, Connection owner, CredentialRepositoryDestination destination);

        void TouchLoginCredentials(Connection connection);
    }
}
