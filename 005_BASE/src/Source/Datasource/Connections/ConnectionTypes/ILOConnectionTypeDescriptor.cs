/*
 * Another URL-configured management type that reports "None" as its default OS. The host is
 * derived from the URL, while domain, user name and password are separate fields in the ILO
 * settings.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ILOConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ILOConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Ilo, ConnectionType.ILO, SvgNames.HPILo)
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

        public override string[] Keywords
        {
            get
            {
                return new string[] { "HP", "ILO" };
            }
        }

        public override string GetHost(Connection connection)
        {
            Uri.TryCreate(connection.ILO.Url, UriKind.Absolute, out var uri);
            return uri?.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.ILO.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ILO.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ILO.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.ILO.Url;
        }

        /// <summary>
        /// The value is stored as the whole URL, so GetHost yields a host afterwards only if that
        /// value is an absolute URL.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            connection.ILO.Url = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.ILO.Domain = domain;
        }

        /// <summary>
        /// Always returns true once the password is stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.ILO.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.ILO.UserName = userName;
        }
    }
}
