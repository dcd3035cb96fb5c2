using System;
using System.Collections.Generic;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the program was asked to open when started from an rdm:// link or the command line (see
    /// ProtocolHandlerManager): the data source, the entries or template, and the values that override theirs.
    /// </summary>
    public static class AutoOpenManager
    {
        public static ProtocolHandlerAction Action { get; set; }

        /// <summary>Quit once the last session opened this way is closed.</summary>
        public static bool CloseOnDisconnnect { get; set; }

        public static Guid[] ConnectionIDs { get; set; } = new Guid[0];

        public static Guid DataSourceID { get; set; }

        public static string Department { get; set; }

        public static string Domain { get; set; }

        public static string Filter { get; set; }

        public static string HostName { get; set; }

        /// <summary>Entries given with the request (not in the data source), found by id like the data source's.</summary>
        public static IEnumerable<Connection> LinkedConnections { get; set; }

        public static SecureString Password { get; set; }

        public static string PortText { get; set; }

        public static string TabPageText { get; set; }

        public static string TabTitle { get; set; }

        public static string TemplateID { get; set; }

        public static string UserName { get; set; }

        /// <summary>Whether a request is waiting: an entry, a template or a filter to open.</summary>
        public static bool HasRequest => Action != ProtocolHandlerAction.None && ((ConnectionIDs != null && Array.Exists(ConnectionIDs, id => id != Guid.Empty)) || !string.IsNullOrEmpty(TemplateID) || !string.IsNullOrEmpty(Filter));

        /// <summary>Forgets the request once handled.</summary>
        public static void Clear()
        {
            Action = ProtocolHandlerAction.None;
            ConnectionIDs = new Guid[0];
            DataSourceID = Guid.Empty;
            Department = Domain = Filter = HostName = PortText = TabPageText = TabTitle = TemplateID = UserName = null;
            Password = null;
            LinkedConnections = null;
        }
    }
}
