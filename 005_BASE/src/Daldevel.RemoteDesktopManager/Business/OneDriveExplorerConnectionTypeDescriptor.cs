/*
 * Describes the OneDrive explorer connection type, whose credentials live in connection.SkyDrive,
 * with the LiveID serving as both user name and launch parameter. It belongs to the web-browser
 * category, runs embedded or built-in but not externally, supports credentials and a credential
 * repository, and turns connection overrides off.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class OneDriveExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public OneDriveExplorerConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_SkyDrive, Daldevel.RemoteDesktopManager.ConnectionType.SkyDrive, Daldevel.RemoteDesktopManager.Managers.SvgNames.OneDrive)
        {
            base.ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.WebBrowser;
            base.SupportConnectionOverrides = false;
            base.SupportEmbedded = true;
            base.SupportExternal = false;
            base.SupportBuiltIn = true;
            base.SupportCredentialRepository = true;
            base.SupportCredentials = true;

        }

        public override string GetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return connection.SkyDrive.Password;
        }
        public override string GetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.SkyDrive.LiveID;
        }
        public override string GetParameter(Connection connection)
        {
            return connection.SkyDrive.LiveID;
        }
        public override bool SetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, string password)
        {
            connection.SkyDrive.Password = password;
            return true;
        }

        public override void SetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection, string userName)
        {
            // An empty user name never erases an existing LiveID: with LiveID "a" and userName "",
            // the call returns early and "a" stays. An empty LiveID is still overwritten, even by
            // an empty value.
            if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(connection.SkyDrive.LiveID))
                return;
            connection.SkyDrive.LiveID = userName;
        }

    }
}
