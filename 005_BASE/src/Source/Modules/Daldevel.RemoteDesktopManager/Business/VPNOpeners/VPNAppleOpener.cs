/*
 * Opens and closes macOS VPN services in one of two ways: by launching scutil (the Terminal
 * method) or by running osascript with an AppleScript that works network preferences through
 * System Events. Open and Close choose the way from AppleVPNMethod. The builder methods assemble a
 * command line, and ExecuteOpen or ExecuteClose then run it under a wait-progress dialog and turn
 * exceptions into error messages. ProcessResult derives the open result from the exit code unless
 * IgnoreErrorCode is set. Each user value passes through Escape before it is placed between double
 * quotes.
 */
using System;
using System.Diagnostics;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNAppleOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.Apple;

        public override bool Close(string vpnName, Connection vpn)
        {
            if (vpn.VPN.AppleVPNMethod == AppleVPNMethod.Terminal)
            {
                return TerminalClose(vpnName, vpn);
            }

            return AppleScriptClose(vpnName, vpn);
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            if (vpn.VPN.AppleVPNMethod == AppleVPNMethod.Terminal)
            {
                return TerminalOpen(vpn);
            }

            return AppleScriptOpen(vpn);
        }

        /// <summary>
        /// Doubles backslashes, then puts a backslash before each double quote, so the value stays
        /// inside a double-quoted string. For example, ab"c\d becomes ab\"c\\d. Backslashes are
        /// escaped first so that the backslashes added for quotes are not doubled. Null or empty
        /// input yields an empty string.
        /// </summary>
        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Replace(@"\", @"\\").Replace("\"", @"\""");
        }

        /// <summary>
        /// Builds a script that disconnects the named service only if it exists in the current
        /// network location. Close uses the vpnName argument, not AppleVPNName.
        /// </summary>
        private bool AppleScriptClose(string vpnName, Connection vpn)
        {
            VPNConnection configuration = vpn.VPN;
            StringBuilder parameters = new StringBuilder();
            
            parameters.Append(@"-e 'tell application ""System Events""' ");
            parameters.Append(@"-e 'tell current location of network preferences' ");
            parameters.Append(String.Format(@"-e 'set VPN to service ""{0}""' ", Escape(vpnName)));
            parameters.Append(@"-e 'if exists VPN then disconnect VPN' ");
            parameters.Append(@"-e 'end tell' ");
            parameters.Append(@"-e 'end tell' ");

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "osascript";
            info.Arguments = parameters.ToString();
            info.UseShellExecute = true;

            return ExecuteClose(info, configuration.IgnoreErrorCode);
        }

        private VpnResult AppleScriptOpen(Connection vpn)
        {
            VPNConnection configuration = vpn.VPN;

            string appleVPNName = configuration.AppleVPNName;
            // AutofillDelay is in milliseconds, while AppleScript's delay takes seconds. For
            // example, 1500 becomes 1.5.
            double delay = configuration.AutofillDelay / 1000.0;
            string username = configuration.UserName;
            string password = configuration.Password;

            StringBuilder parameters = new StringBuilder();
            parameters.Append(@"-e 'tell application ""System Events""' ");
            parameters.Append(@"-e 'tell current location of network preferences' ");
            parameters.Append(String.Format(@"-e 'set VPN to service ""{0}""' ", Escape(appleVPNName)));
            // Mirrors the script in AppleScriptClose, with connect in place of disconnect and the
            // configured AppleVPNName as the service.
            parameters.Append(@"-e 'if exists VPN then connect VPN' ");
            parameters.Append(@"-e 'end tell' ");
            parameters.Append(@"-e 'end tell' ");

            if (configuration.SendCredentialsThroughKeystrokes)
            {
                var isUserNameNotCompletelyEmpty = !string.IsNullOrEmpty(username);
                // This flag is also true when only the username is set. So whenever either value
                // is present, the password keystroke and key code 36 are sent, even if the
                // password is empty.
                var isPasswordNotCompletelyEmpty = !string.IsNullOrEmpty(password) || isUserNameNotCompletelyEmpty;

                if (isUserNameNotCompletelyEmpty || isPasswordNotCompletelyEmpty)
                {
                    // After the delay the keystrokes go to whichever window has focus, in this
                    // order: username and tab (only if a username is set), then the password, then
                    // key code 36.
                    parameters.Append(String.Format(@"-e 'delay {0}' ", delay.ToString()));
                    parameters.Append(@"-e 'tell application ""System Events""' ");
                    if (isUserNameNotCompletelyEmpty)
                    {
                        parameters.Append(String.Format(@"-e 'keystroke ""{0}""' ", Escape(username)));
                        parameters.Append(@"-e 'keystroke tab' ");
                    }
                    parameters.Append(String.Format(@"-e 'keystroke ""{0}""' ", Escape(password)));
                    parameters.Append(@"-e 'keystroke (key code 36)' ");
                    parameters.Append(@"-e 'end tell' ");
                }
            }

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "osascript";
            info.Arguments = parameters.ToString();
            info.UseShellExecute = true;

            return ExecuteOpen(info, configuration.ShowConsoleError, vpn, configuration, appleVPNName);
        }

        /// <summary>
        /// Runs the close command inside a wait dialog. After a 200 ms pause the process is started
        /// and given up to 10 seconds. The result is true when IgnoreErrorCode is set; otherwise it
        /// is true only for exit code zero.
        /// </summary>
        private bool ExecuteClose(ProcessStartInfo processStartInfo, bool ignoreErrorCode)
        {
            bool isCorrectlyClosed;

            try
            {
                if (OptionService.IsDebugLevel(DebugLevel.High))
                {
                    LogManager.LogInfo("Closing VPN with command line: " + processStartInfo.FileName + " " + processStartInfo.Arguments);
                }

                // Starts as false so the method returns false if the action never assigns it.
                isCorrectlyClosed = false;
                UIService.ShowWaitProgress(MsgResources.ClosingVPNConnection, () =>
                {
                    UIService.Sleep(200);
                    var process = Process.Start(processStartInfo);
                    process.WaitForExit(10000);

                    if (ignoreErrorCode)
                    {
                        isCorrectlyClosed = true;
                    }
                    else
                    {
                        isCorrectlyClosed = process.ExitCode == 0;
                    }
                }, null);

                return isCorrectlyClosed;
            }
            catch (Exception ex)
            {
                // Any exception while starting or waiting for the process is logged, shown as a
                // disconnect error, and reported as false.
                LogManager.LogInfo(ex.ToString());
                UIService.ShowErrorMessage(MsgResources.UnableToDisconnectVPN, false);
                return false;
            }
        }

        /// <summary>
        /// Starts the open command through StartProcessHelper inside a wait dialog. It allows up to
        /// 30 seconds and captures output only when ShowConsoleError is set, then leaves the
        /// judgement of success to ProcessResult.
        /// </summary>
        private VpnResult ExecuteOpen(ProcessStartInfo processStartInfo, bool showConsoleOutput, Connection connection, VPNConnection vpnConnection, string vpnName)
        {
            try
            {
                var startProcess = new StartProcessHelper(processStartInfo);

                UIService.ShowWaitProgress(MsgResources.OpeningVPNConnection, () =>
                {
                    UIService.Sleep(200);
                    if (OptionService.IsDebugLevel(DebugLevel.High))
                    {
                        LogManager.LogInfo("Opening VPN with command line: " + processStartInfo.FileName);   
                    }
                    startProcess.WaitForExit = 30000;
                    startProcess.RedirectOutput = showConsoleOutput;
                    startProcess.Start();
                });

                return ProcessResult(connection, vpnConnection, startProcess, vpnName);
            }
            catch (Exception ex)
            {
                // The error text includes the arguments only at the high debug level; otherwise it
                // names just the program. A not-opened result is then returned under vpnName.
                LogManager.LogInfo(ex.ToString());

                if (OptionService.IsDebugLevel(DebugLevel.High))
                {
                    UIService.ShowErrorMessage(string.Format(MsgResources.UnableToConnectToTheVPNWithYX, processStartInfo.FileName, processStartInfo.Arguments), false);
                }
                else
                {
                    UIService.ShowErrorMessage(string.Format(MsgResources.UnableToConnectVPNWithParameter, processStartInfo.FileName), false);
                }
            }

            return new VpnResult(connection, connection, vpnName, false, null, Application, ApplicationSubType);
        }

        /// <summary>
        /// The exit code stays 0, which counts as success, unless IgnoreErrorCode is off and the
        /// process exists and has exited. A process that has not exited therefore counts as
        /// success.
        /// </summary>
        private VpnResult ProcessResult(Connection connection, VPNConnection vpn, StartProcessHelper startProcess, string vpnName)
        {
            int exitCode = 0;

            if (!vpn.IgnoreErrorCode)
            {
                if (startProcess.Process != null)
                {
                    if (BusinessHelper.HasExited(startProcess.Process))
                    {
                        exitCode = startProcess.Process.ExitCode;
                    }
                }
            }

            if (exitCode != 0)
            {
                // A non-zero code is shown only when the helper captured a message, and the code
                // is appended to it. The result is returned as not opened either way.
                if (!string.IsNullOrEmpty(startProcess.Message))
                {
                    UIService.ShowErrorMessage(startProcess.Message + "\r\n\r\n" + UIResources.lblCode + ":" + exitCode.ToString(), false);   
                }
            }

            return new VpnResult(connection, connection, vpnName, exitCode == 0, null, Application, ApplicationSubType);
        }

        private bool TerminalClose(string vpnName, Connection vpn)
        {
            VPNConnection configuration = vpn.VPN;

            // For example, a service named Office gives the arguments --nc stop "Office".
            var args = "--nc stop \"" + Escape(vpnName) + "\"";

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "scutil";
            info.Arguments = args;
            info.UseShellExecute = true;

            return ExecuteClose(info, configuration.IgnoreErrorCode);
        }

        private VpnResult TerminalOpen(Connection vpn)
        {
            VPNConnection configuration = vpn.VPN;

            string appleVPNName = configuration.AppleVPNName;
            string username = configuration.UserName;
            string password = configuration.Password;
            string secret = configuration.Secret;

            // Optional flags are added only for non-empty values. For example, name Office and
            // user bob, with no password or secret, give --nc start "Office" --user "bob".
            var args = @"--nc start """ + Escape(appleVPNName) + @"""";
            if (!string.IsNullOrEmpty(username))
            {
                args += @" --user """ + Escape(username) + @"""";
            }
            if (!string.IsNullOrEmpty(password))
            {
                args += @" --password """ + Escape(password) + @"""";
            }
            if (!string.IsNullOrEmpty(secret))
            {
                args += @" --secret """ + Escape(secret) + @"""";
            }

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "scutil";
            info.Arguments = args;
            info.UseShellExecute = true;

            return ExecuteOpen(info, configuration.ShowConsoleError, vpn, configuration, appleVPNName);
        }
    }
}
