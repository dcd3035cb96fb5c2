/*
 * Runs a user-configured executable to open or close a VPN. The path goes through variable
 * expansion first. A missing file shows a warning and returns a failure value: false for close,
 * null for open.
 */
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNCustomOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.Custom;

        public override bool Close(string vpnName, Connection vpn)
        {
            VPNConnection configuration = vpn.VPN;

            string executable = VariableManager.ExpandVariables(configuration.ExecutableFileName);

            if (!File.Exists(executable))
            {
                UIService.ShowWarningMessage(MsgResources.UnableToFindExecutable, false);
                return false;
            }

            // The process is not awaited, so true only means that it was started.
            Process.Start(executable, configuration.CloseArguments);
            return true;
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            return DoOpen(vpn);
        }

        private VpnResult DoOpen(Connection vpn)
        {
            VPNConnection configuration = vpn.VPN;

            string executable = VariableManager.ExpandVariables(configuration.ExecutableFileName);

            if (!File.Exists(executable))
            {
                UIService.ShowWarningMessage(MsgResources.UnableToFindExecutable, false);
                return null;
            }
            Process.Start(executable, configuration.OpenArguments);

            // WaitInterval is in seconds and is converted to milliseconds. For example, 5 gives a
            // 5000 ms wait; zero or a negative value skips the wait.
            if (configuration.WaitInterval > 0)
            {
                VPNService.ShowWaitVPN(configuration.WaitInterval * 1000);
            }

            // Success is reported without checking the started process, which is not kept in the
            // result.
            return new VpnResult(vpn, vpn, configuration.Name, true, null, Application, ApplicationSubType);
        }
    }
}
