/*
 * Describes the BeyondTrust Password Safe connection type and maps the generic host, domain, user
 * name and password accessors onto the connection's BeyondTrustPasswordSafeConsole object. Host is
 * read and written through that object as declared. Domain, user name and password are reached by
 * casting it to WebConnection, so those members throw InvalidCastException if it holds any other
 * type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    public class BeyondTrustPasswordSafeConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustPasswordSafeConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_BeyondTrustPasswordSafe, ConnectionType.BeyondTrustPasswordSafe, SvgNames.BeyondTrustPasswordSafe)
        {
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            // Besides the credential and override support set above, the type is marked as
            // excluded from the free edition and as deprecated.
            this.IsExcludedFromFree = true;
            this.IsDeprecated = true;
        }

        public override string GetHost(Connection connection)
        {
            return connection.BeyondTrustPasswordSafeConsole.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return ((WebConnection)connection.BeyondTrustPasswordSafeConsole).Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // A null connection yields an empty string rather than null.
            if (connection == null)
            {
                return string.Empty;
            }

            return ((WebConnection)connection.BeyondTrustPasswordSafeConsole).Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return ((WebConnection)connection.BeyondTrustPasswordSafeConsole).UserName;
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.BeyondTrustPasswordSafeConsole.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            ((WebConnection)connection.BeyondTrustPasswordSafeConsole).Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // Returns false and stores nothing when either the connection or its console object is
            // null. True means the password was written, so callers can tell whether it was kept.
            if (connection?.BeyondTrustPasswordSafeConsole == null)
            {
                return false;
            }

            ((WebConnection)connection.BeyondTrustPasswordSafeConsole).Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            ((WebConnection)connection.BeyondTrustPasswordSafeConsole).UserName = userName;
        }
    }
}
