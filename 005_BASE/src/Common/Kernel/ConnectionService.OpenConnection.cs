namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

    public static partial class ConnectionService
    {
        /// <summary>Opens the entry the way its own settings say (embedded or not), as a double click does.</summary>
        public static ConnectionResult OpenConnection(Connection connection) => Instance.OpenConnection(connection, new OpenConnectionParameter());
    }
}
