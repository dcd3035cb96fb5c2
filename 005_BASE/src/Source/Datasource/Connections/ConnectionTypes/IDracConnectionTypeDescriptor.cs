/*
 * A remote-management card type that opens embedded, externally or built in, supports embedded
 * reconnect and reports "None" as its default OS. It is configured by a single URL: the host is
 * derived from that URL, while the user name and password are stored beside it.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class IDracConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public IDracConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_IDrac, ConnectionType.IDrac, SvgNames.DellIDrac)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportReconnectEmbedded = true;
            this.SupportBuiltIn = true;
            this.SupportConnectionOverrides = true;
        }

        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        public override string GetHost(Connection connection)
        {
            try
            {
                var uri = new Uri(connection.IDrac.Url);
                return uri.Host;
            }
            catch
            {
                return null;
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.IDrac.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.IDrac.UserName;
        }

        /// <summary>
        /// The full URL, not the host, is the parameter.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.IDrac.Url;
        }

        /// <summary>
        /// Always returns true once the password is stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.IDrac.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.IDrac.UserName = userName;
        }
    }
}
