/*
 * Describes the ITerm terminal connection type, which keeps host and port together in one Url
 * string and keeps the user name and password in connection.ITerm. The host and port getters split
 * that Url with BusinessHelper.TrimPort and ExtractPort, and the setters rebuild it with
 * BuildHost, so the Url stays the single stored source for both parts. The constructor puts the
 * type in the Terminal category, marks it deprecated and lets it reconnect when embedded.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ITermConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ITermConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Iterm, Daldevel.RemoteDesktopManager.ConnectionType.ITerm, Daldevel.RemoteDesktopManager.Managers.SvgNames.ITerm)
        {
            base.ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Terminal;
            base.SupportReconnectEmbedded = true;
            base.IsDeprecated = true;
        }

        public override string[] Keywords => new[] { "SSH", "TELNET" };

        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return BusinessHelper.TrimPort(connection.Url);
        }
        public override string GetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return connection.ITerm.Password;
        }
        public override int GetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return BusinessHelper.ExtractPort(connection.Url);
        }
        public override string GetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.ITerm.UserName;
        }
        public override string GetHostWithPort(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.Url;
        }
        public override void SetHost(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            if (connection == null)
                return;
            // The port read from the current Url is carried over, so changing the host does not
            // lose it: for a Url holding host "a" and port 2222, SetHost(connection, "b") rebuilds
            // the Url from "b" and 2222.
            connection.Url = BusinessHelper.BuildHost(BusinessHelper.TrimPort(host), BusinessHelper.ExtractPort(connection.Url));
        }
        public override bool SetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, string password)
        {
            connection.ITerm.Password = password;
            return true;
        }
        public override void SetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection, string userName)
        {
            connection.ITerm.UserName = userName;
        }
        public override void SetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection, int port)
        {
            // Builds the new Url from the current host part and the given port, then stores it
            // through SetHostWithPort, so writes of the whole Url go through that one method.
            SetHostWithPort(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Url), port));
        }
        public override void SetHostWithPort(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            if (connection == null)
                return;
            connection.Url = host;
        }
    }
}
