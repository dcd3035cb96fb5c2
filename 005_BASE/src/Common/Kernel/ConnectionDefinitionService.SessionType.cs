namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;

    public static partial class ConnectionDefinitionService
    {
        /// <summary>Whether the entry is a session (a template of a session counts as one).</summary>
        public static bool IsSessionType(Connection connection) => IsSessionType(connection, true);
    }
}
