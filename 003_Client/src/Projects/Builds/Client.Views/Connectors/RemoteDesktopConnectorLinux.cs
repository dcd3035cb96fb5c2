/*
 * Launches RDP entries on Linux in an external client process. ApplyOpenConnectionMode adjusts the
 * console and screen-size settings for the chosen mode. Connect has CreateProcess ask the user
 * which client to use and write or locate the .rdp file. It then starts the client with redirected
 * input and feeds it the password as one line on standard input. When the process exits the
 * connection is closed, and a temporary .rdp file written for it is deleted.
 */
using Client;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using System.Diagnostics;
using System.IO;
using System.Text;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(RDPConnectionTypeDescriptor), false)]
    public class RemoteDesktopConnector : BaseConnector
    {
        public override void ApplyOpenConnectionMode(Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (connection == null)
            {
                return;
            }

            // The mode-specific settings below are applied after the base adjustments, so they win
            // over any the base makes to the same fields.
            base.ApplyOpenConnectionMode(connection, openConnectionMode);

            switch (openConnectionMode)
            {
                case OpenConnectionMode.AdministrativeMode:
                    connection.Console = true;
                    break;
                case OpenConnectionMode.FullScreenMode:
                    connection.ScreenSize = ScreenSize.FullScreen;
                    break;
                case OpenConnectionMode.PublicMode:
                    connection.Console = false;
                    break;
                default:
                    break;
            }
        }

        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            string filename;
            string rdpFileName;
            Process process = CreateProcess(connection, out filename, out rdpFileName, openConnectionMode);

            if (process == null)
            {
                return null;
            }

            // CheckForApp accepts any name, so this check does not stop a launch.
            if (!CheckForApp(process.StartInfo.FileName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(connection.RDPFileName))
            {
                // Only the temporary file made for this session; an entry's own .rdp file stays.
                process.Exited += (sender, e) => File.Delete(rdpFileName);
            }

            try
            {
                // The Exited handlers fire only because CreateProcess sets EnableRaisingEvents.
                process.Start();
                process.WaitForInputIdle();

                string tmpPwd = connection.RDP.Password;
                // With auto-fill disabled the user types the password in a prompt. Cancelling
                // kills the already started client if it is still running and returns no result.
                if (OptionManager.Options.RDPDisableExternalSessionPasswordAutoFill)
                {
                    var credentialsPomptWindow = new ExternalCredentialsPomptWindow(connection.RDP.UserName);
                    if (credentialsPomptWindow.Run() == (int)ResponseType.Cancel)
                    {
                        credentialsPomptWindow.Destroy();
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                        return null;
                    }
                    tmpPwd = credentialsPomptWindow.Password;
                    credentialsPomptWindow.Destroy();
                }

                // The password line goes to the redirected input, which the FreeRDP arguments read
                // through /from-stdin; a custom client receives the same line.
                process.StandardInput.WriteLine(tmpPwd);
                return new ConnectionResult(ConnectionType.RDP, connection, openConnectionMode, process);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIManager.ShowErrorMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses RDP text written from the connection's settings when Data is empty, and otherwise
        /// the embedded data decoded as UTF-8. The text is stored in a .rdp file encoded as UTF-16
        /// (Encoding.Unicode), and that file's path is returned.
        /// </summary>
        private static string CreateTempConnection(Connection connection, string name, OpenConnectionMode openConnectionMode)
        {
            return CreateTempConnectionConfigurationFile(string.IsNullOrEmpty(connection.Data) ? ImportExportService.WriteToRDP(connection, openConnectionMode) : Encoding.UTF8.GetString(connection.EmbeddedData), name, ".rdp", Encoding.Unicode);
        }

        private static Process CreateProcess(Connection connection, out string appName, out string rdpFileName, OpenConnectionMode openConnectionMode)
        {
            StringBuilder sb = new StringBuilder();

            // The dialog lists the RDP client choices for this connection, and its result decides
            // the program below.
            var dialog = new SelectExternaleclientWindow<RDPType>(RDPType.FreeRDP, connection, ImageResources.RibbonRDPLarge, RDPType.Rdesktop, RDPType.RemminaRDP, RDPType.MicrosoftRDP, RDPType.Azure, RDPType.HyperV);

            // An entry's own .rdp file is used by full path. Otherwise a temporary file is written
            // from the connection, and this happens before the dialog is shown.
            rdpFileName = string.IsNullOrEmpty(connection.RDPFileName) ? CreateTempConnection(connection, connection.Name, openConnectionMode): FileUtils.GetFullPath(connection.RDPFileName);
            appName = "xfreerdp";

            if (dialog.Run() == (int)ResponseType.Cancel)
            {
                return null;
            }

            // Standard input must be redirected for Connect's password write, and redirection
            // requires UseShellExecute to be false.
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };

            if (!dialog.IsCustom)
            {
                // Of the built-in choices only FreeRDP sets a program here. For a file /tmp/a.rdp
                // the arguments become " /tmp/a.rdp /from-stdin".
                if (dialog.Client == RDPType.FreeRDP)
                {
                    processStartInfo.FileName = appName;
                    sb.Append(" " + rdpFileName);
                    sb.Append(" /from-stdin");
                    processStartInfo.Arguments = sb.ToString();
                }
            }
            else
            {
                // A custom client gets its own program and the expanded custom arguments, without
                // the .rdp path added.
                processStartInfo.FileName = dialog.CustomClient;
                processStartInfo.Arguments = VariableManager.ExpandVariables(" " + dialog.CustomArguments);
            }

            // Destroyed only after all of the dialog's choices have been read above.
            dialog.Destroy();

            Process process = new Process()
            {
                StartInfo = processStartInfo,
                EnableRaisingEvents = true
            };

            // Closes the connection in the application when the client process exits.
            process.Exited += (object sender, System.EventArgs e) =>
            {
                ActionManager.CloseConnection(connection);
            };

            return process;
        }

        /// <summary>
        /// Returns true for any client name.
        /// </summary>
        private bool CheckForApp(string clientName)
        {
            return true;
        }
    }
}
