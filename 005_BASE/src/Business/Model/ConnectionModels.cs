using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>What the quick connect window asks to open.</summary>
    public class QuickConnectParameter
    {
        public OpenConnectionMode ConnectionMode { get; set; }

        public string HostName { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the strings, this stays null until set.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>The kind to open: a type name (RDP, SSH, VNC, ARD, WEB, Wayk) or the id of a template.</summary>
        public string QuickConnectType { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;
    }

    /// <summary>An entry that uses another one, and how.</summary>
    public class LinkedConnectionInfo
    {
        /// <summary>
        /// Neither argument is checked. A null connection is accepted, and ToString copes with it.
        /// </summary>
        public LinkedConnectionInfo(Connection connection, LinkedConnectionInfoOrigin origin)
        {
            Connection = connection;
            Origin = origin;
        }

        public Connection Connection { get; }

        public LinkedConnectionInfoOrigin Origin { get; }

        public override string ToString()
        {
            // Gives empty text when no entry is set, so lists never show "null".
            return Connection?.ToString() ?? string.Empty;
        }
    }

    /// <summary>A status an entry can be given (locked, disabled, warning, ...).</summary>
    public class ConnectionStatusDescriptor
    {
        public ConnectionStatusBehavior Behavior { get; set; }

        /// <summary>The status id stored in the entry.</summary>
        public string ID { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public override string ToString()
        {
            // The status is shown by its name, which is empty until set.
            return Name;
        }
    }
}
