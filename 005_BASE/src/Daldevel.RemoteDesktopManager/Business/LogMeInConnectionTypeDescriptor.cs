/*
 * Describes the LogMeIn connection type, which reads and writes its values on connection.LogMeIn.
 * The host name comes from RssImportName. The URL getters and the launch parameter all return the
 * same Url field. User name and password are read and written through a WebConnection cast of that
 * object. The constructor enables embedded, external and built-in modes and reconnecting when
 * embedded.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class LogMeInConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public LogMeInConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_LogMeIn, Daldevel.RemoteDesktopManager.ConnectionType.LogMeIn, Daldevel.RemoteDesktopManager.Managers.SvgNames.LogMeIn)
        {
            base.SupportEmbedded = true;
            base.SupportExternal = true;
            base.SupportReconnectEmbedded = true;
            base.SupportBuiltIn = true;
        }

        /// <summary>
        /// Reports the literal string "None" as this type's default OS rather than a named system.
        /// </summary>
        public override string DefaultOS => "None";

        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.LogMeIn.RssImportName;
        }
        public override string GetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            // The cast requires connection.LogMeIn to be a WebConnection at run time; otherwise it
            // throws InvalidCastException. The user-name getter and both credential setters depend
            // on the same cast.
            return ((RemoteDesktopManager.Business.WebConnection)connection.LogMeIn).Password;
        }
        public override string GetHostUrl(Connection connection)
        {
            return connection.LogMeIn.Url;
        }
        public override string GetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return ((RemoteDesktopManager.Business.WebConnection)connection.LogMeIn).UserName;
        }

        public override string GetHostUrlMain(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.LogMeIn.Url;
        }

        /// <summary>
        /// Returns the same Url as GetHostUrl and GetHostUrlMain, so all three always agree, and
        /// SetHostUrl changes all of them at once.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.LogMeIn.Url;
        }

        public override bool SetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, string password)
        {
            ((RemoteDesktopManager.Business.WebConnection)connection.LogMeIn).Password = password;
            return true;
        }

        public override void SetHostUrl(Connection connection, string url)
        {
            connection.LogMeIn.Url = url;
        }

        public override void SetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection, string userName)
        {
            ((RemoteDesktopManager.Business.WebConnection)connection.LogMeIn).UserName = userName;
        }

    }
}
