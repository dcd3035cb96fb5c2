using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class GroupConnectionTypeManager
    {
        /// <summary>The folders above the entry, from the root down to its own folder (a folder entry included).</summary>
        public static Connection[] GetInheritedGroups(Connection connection)
        {
            // This overload passes true. ApplyInheritedVPN calls the two-argument form with false.
            return GetInheritedGroups(connection, true);
        }
    }
}
