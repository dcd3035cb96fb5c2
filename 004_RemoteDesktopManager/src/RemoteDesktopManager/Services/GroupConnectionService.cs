/*
 * Exposes group lookups over connection arrays as an IGroupConnectionService. Both methods forward
 * their arguments unchanged to the static GroupConnectionManager and return its result.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    #region

    using System.Collections.Generic;

    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;

    #endregion

    public class GroupConnectionService : IGroupConnectionService
    {
        #region Properties

        public string ServiceName => "GroupConnectionService";

        #endregion

        #region Methods

        public Connection[] GetAvailableGroups(Connection[] allConnections, Connection includeConnection)
        {
            return GroupConnectionManager.GetAvailableGroups(allConnections, includeConnection);
        }

        /// <summary>
        /// When omitted, the optional flags are passed as false and true, in that order.
        /// </summary>
        public List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            return GroupConnectionManager.GetConnectionGroupList(connections, showCredentialGroupOnly, loadCredentialsInSessions);
        }

        #endregion
    }
}
