using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using ConnectionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionService;
using PrivateConnectionService = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService;

namespace Client.Helpers
{
    /// <summary>
    /// Lists the settings views offer in their credential combo boxes: the credential entries (and data entries
    /// holding credentials) of the current data source, or of the user's personal vault, sorted by full name.
    /// </summary>
    public static class UIHelper
    {
        public static List<Connection> GetAvailableCredentials()
        {
            return Sorted(ConnectionService.CredentialsAndCredentialDataEntries);
        }

        public static List<Connection> GetAvailablePersonalCredentials()
        {
            return Sorted(PrivateConnectionService.CredentialsAndCredentialDataEntries);
        }

        private static List<Connection> Sorted(IEnumerable<Connection> connections)
        {
            return (connections ?? Enumerable.Empty<Connection>())
                .Where(connection => connection != null)
                .OrderBy(connection => connection.NameFull ?? string.Empty, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
    }
}
