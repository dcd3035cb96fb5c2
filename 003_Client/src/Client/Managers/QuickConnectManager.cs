using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Opens a host without an entry: a temporary session of the chosen kind (or a copy of a template) given the host,
    /// user name and password typed in the quick connect window. Nothing is saved in the data source.
    /// </summary>
    public static class QuickConnectManager
    {
        public static bool QuickConnect(QuickConnectParameter parameter)
        {
            if (parameter == null || string.IsNullOrWhiteSpace(parameter.HostName))
                return false;

            Connection connection = CreateConnection(parameter.QuickConnectType);
            if (connection == null)
                return false;

            string host = parameter.HostName.Trim();
            connection.Name = host;
            connection.IsQuickConnect = true;

            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(connection);
            if (descriptor == null)
            {
                connection.Url = host;
            }
            else
            {
                descriptor.SetHostWithPort(connection, host);
                if (!string.IsNullOrEmpty(parameter.UserName))
                    descriptor.SetHostUserName(connection, parameter.UserName);

                string password = parameter.Password?.FromSecureString();
                if (!string.IsNullOrEmpty(password))
                    descriptor.SetHostPassword(connection, password);
            }

            if (!OptionManager.Options.QuickConnect.Contains(host))
            {
                OptionManager.Options.QuickConnect.Insert(0, host);
                OptionManager.SaveOptions(false);
            }

            ConnectionResult result = Kernel.ConnectionService.OpenConnection(connection, new OpenConnectionParameter(parameter.ConnectionMode));
            return result != null;
        }

        // The quick connect kinds are type names; anything else is the id of a template.
        private static Connection CreateConnection(string quickConnectType)
        {
            ConnectionType? type = (quickConnectType ?? string.Empty).ToUpperInvariant() switch
            {
                "" or "RDP" => ConnectionType.RDPConfigured,
                "SSH" => ConnectionType.SSHShell,
                "VNC" => ConnectionType.VNC,
                "ARD" => ConnectionType.AppleRemoteDesktop,
                "WEB" => ConnectionType.WebBrowser,
                "WAYK" => ConnectionType.Wayk,
                _ => null,
            };

            if (type.HasValue)
                return Kernel.ConnectionService.CreateConnectionInstance(type.Value, true);

            Connection template = TemplateManager.CreateFromTemplate(quickConnectType, true);
            return template;
        }
    }
}
