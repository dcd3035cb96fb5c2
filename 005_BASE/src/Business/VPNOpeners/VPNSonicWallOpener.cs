using System;
using System.Diagnostics;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNSonicWallOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.SonicWall;


        /// <summary>
        /// Sends a disconnect URI that names no profile, and returns true as soon as the process
        /// starts, without checking what the client then does.
        /// </summary>
        public override bool Close(string vpnName, Connection vpn)
        {
            var psInfo = new ProcessStartInfo();

            try
            {
                psInfo.FileName = "open";
                psInfo.Arguments = "mobileconnect://disconnect/";

                psInfo.UseShellExecute = true;

                if (OptionService.IsDebugLevel(DebugLevel.Default))
                {
                    LogManager.LogInfo(string.Format("Closing SonicWall VPN with command line: {0} {1}", psInfo.FileName, psInfo.Arguments));
                }

                Process.Start(psInfo);
                return true;

            }
            catch (Exception exception)
            {
                LogManager.LogInfo(exception.ToString());
                UIService.ShowErrorMessage(LocalizationService.UnableToDisconnectSonicWallVPN);
                return false;
            }
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            var vpnConnection = vpn.VPN;
            var appPath = InstallationPathService.GetFullPathForApplication("SonicWALL Mobile Connect");
            // An empty path, or a path inside a .Trash folder, counts as not installed. The method
            // then returns null after the error message, which differs from the failed result
            // returned at the end.
            if (string.IsNullOrWhiteSpace(appPath) || appPath.Contains(".Trash"))
            {
                UIService.ShowErrorMessage(string.Format(Properties.MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, "SonicWALL Mobile Connect"));
                return null;
            }

            // Obviously, if we use a command line interface (we trigger the app through an URI), we have to stick to the
            // possibilities offered by the command line interface.

            // example : mobileconnect://connect/?name=127.0.0.1%20(SSLVPN)
            var connectionName = (string.IsNullOrEmpty(vpnConnection.SonicProfile)) ? vpnConnection.SonicServer : vpnConnection.SonicProfile;

            // Each field is added only when non-empty, escaped with Uri.EscapeDataString, and
            // preceded by & only if something is already present. For example, profile "Main
            // Site", server "gw" and user "u1" give name=Main%20Site&server=gw&username=u1. With
            // every field empty, the URI ends in a bare ?.
            var mobileConnectParams = string.Empty;
            if (!string.IsNullOrEmpty(vpnConnection.SonicProfile))
            {
                mobileConnectParams = mobileConnectParams + "name=" + Uri.EscapeDataString(vpnConnection.SonicProfile);
            }

            if (!string.IsNullOrEmpty(vpnConnection.SonicServer))
            {
                if (!string.IsNullOrEmpty(mobileConnectParams))
                {
                    mobileConnectParams += "&";
                }
                mobileConnectParams = mobileConnectParams + "server=" + Uri.EscapeDataString(vpnConnection.SonicServer);
            }

            if (!string.IsNullOrEmpty(vpnConnection.SonicUserName))
            {
                if (!string.IsNullOrEmpty(mobileConnectParams))
                {
                    mobileConnectParams += "&";
                }
                mobileConnectParams = mobileConnectParams + "username=" + Uri.EscapeDataString(vpnConnection.SonicUserName);
            }

            if (!string.IsNullOrEmpty(vpnConnection.SonicPassword))
            {
                if (!string.IsNullOrEmpty(mobileConnectParams))
                {
                    mobileConnectParams += "&";
                }
                mobileConnectParams = mobileConnectParams + "password=" + Uri.EscapeDataString(vpnConnection.SonicPassword);
            }

            if (!string.IsNullOrEmpty(vpnConnection.SonicRealm))
            {
                if (!string.IsNullOrEmpty(mobileConnectParams))
                {
                    mobileConnectParams += "&";
                }
                mobileConnectParams = mobileConnectParams + "realm=" + Uri.EscapeDataString(vpnConnection.SonicRealm);
            }

            if (!string.IsNullOrEmpty(vpnConnection.SonicDomain))
            {
                if (!string.IsNullOrEmpty(mobileConnectParams))
                {
                    mobileConnectParams += "&";
                }
                mobileConnectParams = mobileConnectParams + "domain=" + Uri.EscapeDataString(vpnConnection.SonicDomain);
            }


            // The AbsoluteUri of this Uri becomes the single argument passed to open.
            var endpoint = new Uri("mobileconnect://connect/?" + mobileConnectParams);

            var psInfo = new ProcessStartInfo();

            try
            {
                psInfo.FileName = "open";
                psInfo.Arguments = endpoint.AbsoluteUri;

                psInfo.UseShellExecute = true;

                if (OptionService.IsDebugLevel(DebugLevel.Default))
                {
                    string info = string.Format("Opening SonicWall VPN with command line: {0} {1}", psInfo.FileName, psInfo.Arguments);

                    // Before logging, the escaped password is replaced by asterisks, matching the
                    // form it takes inside the URI.
                    if (!string.IsNullOrEmpty(vpnConnection.SonicPassword))
                    {
                        LogManager.LogInfo(info.Replace(Uri.EscapeDataString(vpnConnection.SonicPassword), "******"));
                    }
                }

                Process.Start(psInfo);

                // Success here only means the open command started; the client's own connection
                // outcome is not checked.
                return new VpnResult(vpn, vpn, connectionName, true, null, Application, ApplicationSubType);

            }
            catch (Exception exception)
            {
                LogManager.LogInfo(exception.ToString());

                // At debug level the message includes the full argument string; otherwise a
                // generic localized message is shown.
                if (OptionService.IsDebugLevel(DebugLevel.Default))
                {
                    UIService.ShowErrorMessage(string.Format(Properties.MsgResources.UnableToConnectToTheSonicWallVPNX, psInfo.Arguments));
                }
                else
                {
                    UIService.ShowErrorMessage(LocalizationService.UnableToConnectSonicWallVPN);
                }
            }

            // Reached only after an exception; it has the same shape as the success result but
            // with the flag set to false.
            return new VpnResult(vpn, vpn, connectionName, false, null, Application, ApplicationSubType);
        }
    }
}
