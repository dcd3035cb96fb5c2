/*
 * Uses another saved entry, found by ExistingSessionID, as the VPN for this connection. The entry
 * is looked up, copied and adjusted from this VPN's settings: visibility, parent, credentials,
 * dynamic ports, and tunnel types turned into VPN applications. It is then either reused if
 * already open or opened through ConnectionService. When UseOverSecureGateway applies,
 * SetSecureGatewayProxyInformation routes this connection through the existing session's first
 * port forward. Otherwise the host and port may be redirected to the local dynamic port the opened
 * session reports. A static counter limits how deeply such sessions chain.
 */
using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingSessionOpener : VPNOpener
    {
        /// <summary>
        /// Shared by all instances and calls. It is incremented only when the root allows VPN
        /// chaining, and decremented in Open's finally block. Chaining is permitted while its value
        /// before the increment is below 5.
        /// </summary>
        public static int VPNChainingLevel { get; set; } = 0;

        public override VPNApplication Application => VPNApplication.ExistingSession;

        /// <summary>
        /// Parses ExistingSessionID as a Guid, finds that entry and closes its opened instance. An
        /// empty ID or an unknown entry yields false.
        /// </summary>
        public override bool Close(string vpnName, Connection vpn)
        {
            if (string.IsNullOrEmpty(vpn.VPN.ExistingSessionID))
            {
                return false;
            }

            var connection = ConnectionService.FindConnection(new Guid(vpn.VPN.ExistingSessionID));
            if (connection == null)
            {
                return false;
            }

            OpenedConnectionService.Close(connection.ID);
            return true;
        }
        
        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            var configuration = vpn.VPN;
            if (string.IsNullOrEmpty(configuration.ExistingSessionID))
            {
                // With no referenced entry, the result is not opened and has an empty name.
                return new VpnResult(vpn, vpn, string.Empty, false, null, Application, ApplicationSubType);
            }

            var existingConnection = ConnectionService.FindConnection(configuration.ExistingSessionID);

            // Declared before the null check but called only later, so through the captured
            // variable it sees the copy assigned below. It points this connection at the existing
            // session's first port forward. Browser, Telnet, FTP/FTPS and SCP entries get their
            // own proxy settings with empty credentials. Any other type gets a hidden SOCKS5 proxy
            // tunnel entry on localhost at a random port, and this connection is redirected to it.
            void SetSecureGatewayProxyInformation()
            {
                // With no port forward, nothing is changed, including the wait time set at the
                // end.
                if (existingConnection.Terminal.PortForwards.Length < 1)
                {
                    LogManager.LogDebug("No tunnel found, unable to start Secure Gateway.", DebugLevel.High);
                    return;
                }

                // Picks a random port from 49152 to 65535, the dynamic/private range. Only the
                // generic proxy-tunnel branch uses it.
                int port = PortService.RandomPort(49152, 65535);
                if (vpn.ConnectionType == ConnectionType.WebBrowser)
                {
                    vpn.Web.ProxyEnabled = true;
                    vpn.Web.ProxyUrl = existingConnection.Terminal.PortForwards[0].Source;
                    vpn.Web.ProxyPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                    vpn.Web.ProxyUsername = string.Empty;
                    vpn.Web.ProxyPassword = string.Empty;
                }
                else if (vpn.ConnectionType == ConnectionType.Telnet)
                {
                    vpn.Terminal.ProxyMode = ProxyMode.Custom;
                    vpn.Terminal.ProxyType = TelnetTerminalProxyType.HttpConnect;
                    vpn.Terminal.ProxyHost = existingConnection.Terminal.PortForwards[0].Source;
                    vpn.Terminal.ProxyHostPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                    vpn.Terminal.ProxyUsername = string.Empty;
                    vpn.Terminal.ProxyPassword = string.Empty;
                }
                else if (vpn.ConnectionType == ConnectionType.FTP || vpn.ConnectionType == ConnectionType.FTPS)
                {
                    vpn.Ftp.UseProxy = true;
                    vpn.Ftp.ProxyType = FtpProxyType.HTTPConnect;
                    vpn.Ftp.ProxyUrl = existingConnection.Terminal.PortForwards[0].Source;
                    vpn.Ftp.ProxyPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                    vpn.Ftp.ProxyAlwaysAskForPassword = false;
                    vpn.Ftp.ProxyUserName = string.Empty;
                    vpn.Ftp.ProxyPassword = string.Empty;
                }
                else if (vpn.ConnectionType == ConnectionType.SCP)
                {
                    vpn.Scp.UseProxy = true;
                    vpn.Scp.ProxyType = ProxyTunnelType.SOCKS5UserPassword;
                    vpn.Scp.ProxyUrl = existingConnection.Terminal.PortForwards[0].Source;
                    vpn.Scp.ProxyPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                    vpn.Scp.ProxyUserName = string.Empty;
                    vpn.Scp.ProxyPassword = string.Empty;
                }
                else
                {   
                    var proxyTunnel = ConnectionService.CreateConnectionInstance(ConnectionType.ProxyTunnel, false);
                    proxyTunnel.Name = $"{vpn.Name} ({UIResources.gbGateway})";

                    proxyTunnel.ProxyTunnel.Host = vpn.Host;
                    // A negative HostPort is replaced by the default port for this connection's
                    // type.
                    proxyTunnel.ProxyTunnel.Port = vpn.HostPort < 0 ? ConnectionTypeService.GetDefaultPort(vpn) : vpn.HostPort;
                    // The tunnel's credentials and credential references come from the existing
                    // session, not from this connection.
                    proxyTunnel.ProxyTunnel.Username = existingConnection.HostUserName;
                    proxyTunnel.ProxyTunnel.Password = existingConnection.HostPassword;
                    proxyTunnel.CredentialConnectionID = existingConnection.CredentialConnectionID;
                    proxyTunnel.CredentialDynamicValue = existingConnection.CredentialDynamicValue;
                    proxyTunnel.CredentialPrivateVaultSearchString = existingConnection.CredentialPrivateVaultSearchString;
                    proxyTunnel.PersonalConnectionID = existingConnection.PersonalConnectionID;
                    proxyTunnel.ProxyTunnel.ProxyType = ProxyTunnelType.SOCKS5UserPassword;
                    proxyTunnel.ProxyTunnel.LocalHost = "localhost";
                    proxyTunnel.ProxyTunnel.LocalPort = port;
                    proxyTunnel.ProxyTunnel.ProxyHost = existingConnection.Terminal.PortForwards[0].Source;
                    proxyTunnel.ProxyTunnel.ProxyPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                    proxyTunnel.Visibility = (ConnectionVisibility)DefaultBoolean.False;

                    // Once the tunnel is opened, this connection targets localhost at the chosen
                    // port. For example, port 50123 makes it localhost:50123, while the tunnel
                    // leads to the original host and port.
                    ConnectionService.OpenConnection(proxyTunnel);
                    vpn.Host = "localhost";
                    vpn.HostPort = port;
                    vpn.VPN.SecureGatewayOpenedConnectionID = proxyTunnel.ID.ToString();
                }

                // Runs for every connection type once a port forward exists, and overwrites the
                // wait time on this connection's VPN settings.
                vpn.VPN.ExistingSessionWaitTime = -2;
            }
            
            if (existingConnection == null)
            {
                // An unknown ID returns a not-opened result whose first connection is null.
                return new VpnResult(null, vpn, string.Empty, false, null, Application, ApplicationSubType);
            }

            // All later changes go to the object returned by Copy, which takes this VPN's
            // ExistingSessionWaitTime.
            existingConnection = existingConnection.Copy(null);
            existingConnection.VPN.ExistingSessionWaitTime = vpn.VPN.ExistingSessionWaitTime;

            try
            {
                var allowChaining = false;
                // The check uses post-increment. With AllowVPNChaining on, values 0 to 4 allow
                // chaining; at 5 the check fails, but the counter still rises to 6. With no root
                // connection, or with chaining off, the counter is not raised.
                if (RootConnectionManager.RootConnection != null && RootConnectionManager.RootConnection.Root.AllowVPNChaining)
                {
                    allowChaining = VPNChainingLevel++ < 5;
                }

                if (!allowChaining)
                {
                    // When chaining is refused, the copy is forced to NewSession. The log entry
                    // appears only when the limit itself was the reason.
                    if (VPNChainingLevel >= 5)
                    {
                        LogManager.LogDebug("VPNChainingLevel limit reached.", DebugLevel.High);
                    }

                    existingConnection.VPN.Mode = VPNMode.NewSession; //Prevent going multiple time in the VPNChaining Code Path
                }

                if (configuration.OverrideVisibility)
                {
                    existingConnection.Visibility = configuration.Visibility;
                }

                if (configuration.OverrideParent)
                {
                    existingConnection.Parent = vpn;
                }

                if (configuration.ForceAllowMultipleConnections)
                {
                    existingConnection.MetaInformation.AllowMultipleConnections = DefaultBoolean.True;
                }

                existingConnection.VPN.ForceLocalhostWithDynamicPort = configuration.ForceLocalhostWithDynamicPort;

                // Configured RDP entries and proxy tunnels are turned into VPN entries with the
                // matching tunnel application, and they take this VPN's UseDynamicPort.
                if (existingConnection.ConnectionType == ConnectionType.RDPConfigured)
                {
                    existingConnection.ConnectionType = ConnectionType.VPN;
                    existingConnection.VPN.Application = VPNApplication.RDPProxyTunnel;
                    existingConnection.VPN.UseDynamicPort = configuration.UseDynamicPort;
                }
                if (existingConnection.ConnectionType == ConnectionType.ProxyTunnel)
                {
                    existingConnection.ConnectionType = ConnectionType.VPN;
                    existingConnection.VPN.Application = VPNApplication.ProxyTunnel;
                    existingConnection.VPN.UseDynamicPort = configuration.UseDynamicPort;
                }
                if (existingConnection.ConnectionType == ConnectionType.VPN && existingConnection.VPN != null)
                {
                    // For an entry that was already a tunnel VPN, the dynamic port stays on if
                    // either side asks for it. For example, false on the entry and true here gives
                    // true.
                    if (existingConnection.VPN.Application == VPNApplication.RDPProxyTunnel || existingConnection.VPN.Application == VPNApplication.ProxyTunnel)
                    {
                        existingConnection.VPN.UseDynamicPort = existingConnection.VPN.UseDynamicPort || configuration.UseDynamicPort;
                    }
                }

                var existingWatcher = OpenedConnectionService.Find(existingConnection.ID);
                Process process = null;

                // Reuse path, taken when the entry is already open and multiple instances are not
                // allowed, so nothing new is opened. Gateway settings are applied first. Then the
                // stored VpnResult is returned if there is one; otherwise a result is built from
                // the stored connection result's process.
                if (existingWatcher != null && !OpenedConnectionService.AllowMultipleConnection(existingConnection))
                {
                    // True when the final connection is not embedded, or when the caller asks for
                    // External mode. Note that && binds tighter than ||.
                    var supportFinalConnectionOnSecureGateway = !vpn.OpenEmbedded ||
                                              parameter != null &&
                                              parameter.Mode == OpenConnectionMode.External;
                    if (configuration.UseOverSecureGateway && ConnectionTypeService.SupportSecureGatewayUsage(vpn.ConnectionType, supportFinalConnectionOnSecureGateway))
                    {
                        SetSecureGatewayProxyInformation();
                    }

                    if (existingWatcher.VpnResult != null)
                    {
                        return existingWatcher.VpnResult;
                    }
                    else if (existingWatcher.ConnectionResult != null)
                    {
                        process = existingWatcher.ConnectionResult.Process;
                        // For SSH tunnel, configured RDP and proxy tunnel results, the last
                        // VpnResult argument is false; every other reuse passes true.
                        if (existingWatcher.ConnectionResult.ConnectionType == ConnectionType.SSHTunnel ||
                            existingWatcher.ConnectionResult.ConnectionType == ConnectionType.RDPConfigured ||
                            existingWatcher.ConnectionResult.ConnectionType == ConnectionType.ProxyTunnel)
                        {
                            return new VpnResult(existingConnection, vpn, existingConnection.Name, true, process, Application, ApplicationSubType, false);
                        }
                    }
                    return new VpnResult(existingConnection, vpn, existingConnection.Name, true, process, Application, ApplicationSubType, true);
                }

                // A VPN credential entry reference is copied as a whole. Otherwise, any non-empty
                // username, domain or password replaces the host credentials and clears
                // CredentialConnectionID.
                if (!string.IsNullOrEmpty(configuration.VPNCredentialConnectionID))
                {
                    existingConnection.VPN.VPNCredentialConnectionID = configuration.VPNCredentialConnectionID;
                    existingConnection.VPN.CredentialConnectionGroup = configuration.CredentialConnectionGroup;
                    existingConnection.VPN.CredentialDynamicDescription = configuration.CredentialDynamicDescription;
                    existingConnection.VPN.CredentialDynamicValue = configuration.CredentialDynamicValue;
                    existingConnection.VPN.PrivateVaultSearchString = configuration.PrivateVaultSearchString;
                }
                else if (!string.IsNullOrEmpty(configuration.UserName) || !string.IsNullOrEmpty(configuration.Domain) || !string.IsNullOrEmpty(configuration.Password))
                {
                    existingConnection.CredentialConnectionID = string.Empty;
                    existingConnection.HostUserName = configuration.UserName;
                    existingConnection.HostDomain = configuration.Domain;
                    existingConnection.HostPassword = configuration.Password;
                }

                // Overrides are applied after all the adjustments above and before opening.
                ConnectionOverrideService.ApplyOverride(existingConnection, OverrideMode.OpenConnection);
                var result = ConnectionService.OpenConnection(existingConnection);

                if (result != null)
                {
                    var supportFinalConnectionOnSecureGateway = !vpn.OpenEmbedded ||
                                              parameter != null &&
                                              parameter.Mode == OpenConnectionMode.External;
                    
                    if (configuration.UseOverSecureGateway && ConnectionTypeService.SupportSecureGatewayUsage(vpn.ConnectionType, supportFinalConnectionOnSecureGateway))
                    {
                        SetSecureGatewayProxyInformation();
                    }
                    else
                    {
                        // Without the gateway, the host becomes localhost when the result forces
                        // it, or when the result says Auto and the global option is True. A
                        // positive VpnDynamicPort replaces the port.
                        if (result.ForceLocalhost == DefaultBoolean.True || (result.ForceLocalhost == DefaultBoolean.Auto && OptionManager.Options.ForceLocalhostWithDynamicPort == DefaultBoolean.True))
                        {
                            vpn.Host = "localhost";
                        }
                        if (result.VpnDynamicPort > 0)
                        {
                            vpn.HostPort = result.VpnDynamicPort;
                        }
                    }                    
                    process = result.Process;
                }

                // This line is also reached when OpenConnection returns null; the result still
                // reports opened, with a null process.
                return new VpnResult(existingConnection, vpn, existingConnection.Name, true, process, Application, ApplicationSubType);
            }
            finally
            {
                // Runs on every exit from the try block, including the returns on the reuse path.
                VPNChainingLevel--;
            }
        }
    }
}
