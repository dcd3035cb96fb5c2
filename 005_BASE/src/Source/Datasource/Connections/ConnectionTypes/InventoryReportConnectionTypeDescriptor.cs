/*
 * An embedded, built-in tool entry with no external launch, full screen or ping. Its host, domain,
 * user name and password are held in the InventoryReport settings, with overrides and the
 * credential repository enabled.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class InventoryReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public InventoryReportConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_InventoryReport, ConnectionType.InventoryReport, SvgNames.InventoryReport)
        {
            this.ConnectionCategory = ConnectionCategory.Tools;
            this.IsMisc = true;
            this.SupportExternal = false;
            this.SupportEmbedded = true;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportBuiltIn = true;
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "INVENTORY", "REMOTE", "INFORMATION" };
            }
        }

        public override string GetHost(Connection connection)
        {
            return connection.InventoryReport.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.InventoryReport.Domain;
        }

        /// <summary>
        /// The resolving flag is not consulted.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.InventoryReport.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            // The null-conditional returns null for a null connection.
            return connection?.InventoryReport.UserName;
        }

        /// <summary>
        /// This type has no parameter; an empty string is returned rather than null.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.InventoryReport.Domain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection; any value, null included, is stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.InventoryReport.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.InventoryReport.UserName = userName;
        }
    }
}
