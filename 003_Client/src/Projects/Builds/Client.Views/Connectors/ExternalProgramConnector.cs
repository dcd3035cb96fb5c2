using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Opens a session in the outside program of its type (started by its usual command line): the session is
    /// open while the program runs. Secrets the program reads from a file go to files of the user's temporary
    /// folder readable by the user only, deleted when the program ends.
    /// </summary>
    public abstract class ExternalProgramConnector : BaseConnector
    {
        /// <summary>
        /// Holds the paths written or registered until the next cleanup; every cleanup deletes them
        /// all and empties the list.
        /// </summary>
        private readonly List<string> temporaryFiles = new List<string>();

        /// <summary>The program to run (found in the PATH).</summary>
        protected abstract string Program { get; }

        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (connection == null)
            {
                return null;
            }

            string arguments;
            try
            {
                arguments = this.BuildArguments(connection, openConnectionMode);
            }
            catch (IOException e)
            {
                // No process will run, so files already written while building the arguments are
                // deleted here.
                this.DeleteTemporaryFiles();
                UIService.ShowErrorMessage(e.Message);
                return null;
            }

            if (arguments == null)
            {
                // Null arguments cancel the connection. Any files written before the cancel are
                // deleted.
                this.DeleteTemporaryFiles();
                return null;
            }

            var process = new Process
            {
                StartInfo = new ProcessStartInfo(this.Program, arguments) { UseShellExecute = false },
                EnableRaisingEvents = true,
            };
            // The Exited event is raised only because EnableRaisingEvents is set. It deletes the
            // secrets once the program ends.
            process.Exited += (sender, e) => this.DeleteTemporaryFiles();

            try
            {
                process.Start();
            }
            catch (Win32Exception)
            {
                // Win32Exception is raised when the program can't be started, for example when it
                // isn't in the PATH. UseShellExecute is false, so Program is started directly.
                this.DeleteTemporaryFiles();
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, this.Program));
                return null;
            }

            LogManager.LogInfo(string.Format("{0} started for \"{1}\"", this.Program, connection.NameExpanded));
            return new ConnectionResult(connection.ConnectionType, connection, openConnectionMode, process);
        }

        /// <summary>The program's arguments for the entry; null to cancel.</summary>
        protected abstract string BuildArguments(Connection connection, OpenConnectionMode openConnectionMode);

        /// <summary>An argument quoted for the program's command line.</summary>
        protected static string Quote(string value)
        {
            return Core.Console.TerminalLauncher.QuoteArgument(value);
        }

        /// <summary>Writes a secret to a file only the user can read; deleted when the program ends.</summary>
        protected string WriteTemporaryFile(string content, string extension)
        {
            string folder = Path.Combine(Path.GetTempPath(), "RemoteDesktopManager-" + Environment.UserName);
            Directory.CreateDirectory(folder);
            // This runs on every call, also when the folder already exists, so a folder left with
            // wider permissions is narrowed again.
            RestrictToOwner(folder);
            string fileName = Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);
            // The file is created empty and restricted before the secret is written, so the secret
            // is never in a file others can read. Writing first and restricting afterwards would
            // leave a window with default permissions.
            using (File.Create(fileName))
            {
            }

            RestrictToOwner(fileName);
            // A null content gives an empty file.
            File.WriteAllText(fileName, content ?? string.Empty);
            this.temporaryFiles.Add(fileName);
            return fileName;
        }

        /// <summary>Registers a file made by another program, deleted when the session's program ends.</summary>
        protected void AddTemporaryFile(string fileName)
        {
            this.temporaryFiles.Add(fileName);
        }

        protected static void RestrictToOwner(string fileName)
        {
            // The trailing space separates the mode from the quoted path in the chmod command
            // line.
            string mode = Directory.Exists(fileName) ? "700 " : "600 ";
            using (var chmod = Process.Start(new ProcessStartInfo("chmod", mode + Quote(fileName)) { UseShellExecute = false }))
            {
                // Any of these throws IOException: chmod failing to start, running past 2 seconds,
                // or exiting non-zero. Connect catches it, deletes the files written so far and
                // shows the message.
                if (chmod == null || !chmod.WaitForExit(2000) || chmod.ExitCode != 0)
                {
                    throw new IOException("Unable to restrict access to " + fileName);
                }
            }
        }

        private void DeleteTemporaryFiles()
        {
            foreach (string fileName in this.temporaryFiles.ToArray())
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (IOException)
                {
                    // Still in use: the temporary folder is cleaned by the system.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            this.temporaryFiles.Clear();
        }
    }

    /// <summary>VNC sessions in vncviewer (TigerVNC, TightVNC): host::port, the VNC password through a vncpasswd file.</summary>
    [ConnectorForConnectionTypeDescriptor(typeof(VNCConnectionTypeDescriptor), false)]
    public class ExternalVNCConnector : ExternalProgramConnector
    {
        protected override string Program => "vncviewer";

        protected override string BuildArguments(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var descriptor = ConnectionTypeManager.Find(connection);
            string host = descriptor?.GetHost(connection) ?? connection.VNC.Host;
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            // Without a descriptor, the entry's own VNC settings give the host and port.
            int port = descriptor?.GetHostPort(connection) ?? connection.VNC.Port;
            var arguments = new List<string>();
            if (connection.VNC.ViewOnly)
            {
                arguments.Add("-ViewOnly");
            }

            if (openConnectionMode == OpenConnectionMode.FullScreen)
            {
                arguments.Add("-FullScreen");
            }

            string passwordFile = this.CreatePasswordFile(connection.VNC.Password);
            if (passwordFile != null)
            {
                arguments.Add("-passwd " + Quote(passwordFile));
            }

            // "host::port" gives vncviewer a TCP port. With a port of 0 or less, only the host is
            // passed and the viewer picks its default.
            arguments.Add(Quote(port > 0 ? host + "::" + port : host));
            return string.Join(" ", arguments);
        }

        /// <summary>The VNC password in vncpasswd's obfuscated form (vncpasswd -f); null without password or vncpasswd.</summary>
        private string CreatePasswordFile(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }

            try
            {
                var info = new ProcessStartInfo("vncpasswd", "-f") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
                using (var vncpasswd = Process.Start(info))
                {
                    vncpasswd.StandardInput.WriteLine(password);
                    vncpasswd.StandardInput.Close();
                    var output = new MemoryStream();
                    // Standard output is read to its end before waiting. Standard input must
                    // already be closed, or vncpasswd keeps waiting for more input and the read
                    // never ends.
                    vncpasswd.StandardOutput.BaseStream.CopyTo(output);
                    vncpasswd.WaitForExit(5000);
                    if (vncpasswd.ExitCode != 0 || output.Length == 0)
                    {
                        return null;
                    }

                    // The file is created through WriteTemporaryFile so it is restricted and
                    // registered for deletion first. The output is then written as bytes because
                    // it is binary, not text.
                    string fileName = this.WriteTemporaryFile(string.Empty, ".vncpasswd");
                    File.WriteAllBytes(fileName, output.ToArray());
                    return fileName;
                }
            }
            catch (Win32Exception)
            {
                // No vncpasswd: vncviewer asks for the password itself.
                return null;
            }
        }
    }

    /// <summary>TeamViewer sessions: the TeamViewer program connects to the partner ID.</summary>
    [ConnectorForConnectionTypeDescriptor(typeof(TeamViewerConnectionTypeDescriptor), false)]
    public class TeamViewerConnector : ExternalProgramConnector
    {
        protected override string Program => "teamviewer";

        protected override string BuildArguments(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var teamViewer = connection.TeamViewer;
            if (string.IsNullOrEmpty(teamViewer.ID))
            {
                return null;
            }

            // Spaces are dropped from the ID, so "123 456 789" becomes "123456789".
            string arguments = "-i " + Quote(teamViewer.ID.Replace(" ", string.Empty));
            // The password is passed only when the entry doesn't ask for it at connect time.
            if (!teamViewer.PromptForPassword && !string.IsNullOrEmpty(teamViewer.Password))
            {
                arguments += " --Password " + Quote(teamViewer.Password);
            }

            return arguments;
        }
    }

    /// <summary>Web pages opened in the desktop's browser (xdg-open).</summary>
    [ConnectorForConnectionTypeDescriptor(typeof(WebBrowserConnectionTypeDescriptor), false)]
    public class ExternalWebBrowserConnector : ExternalProgramConnector
    {
        protected override string Program => "xdg-open";

        protected override string BuildArguments(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Variables are expanded first. An empty or whitespace-only URL cancels the
            // connection.
            string url = VariableManager.ExpandVariables(connection.WebBrowserUrl ?? string.Empty);
            return string.IsNullOrWhiteSpace(url) ? null : Quote(url);
        }
    }

    /// <summary>
    /// PuTTY sessions in the putty program: the protocol of the entry's sub-mode, its user, port and private key;
    /// the password goes through a file (-pwfile) rather than the command line.
    /// </summary>
    [ConnectorForConnectionTypeDescriptor(typeof(PuttyConnectionTypeDescriptor), false)]
    public class PuttyConnector : ExternalProgramConnector
    {
        protected override string Program => "putty";

        protected override string BuildArguments(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var descriptor = ConnectionTypeManager.Find(connection);
            string host = descriptor?.GetHost(connection);
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            var arguments = new List<string>();
            switch (connection.SubMode)
            {
                case 2:
                    arguments.Add("-telnet");
                    break;
                case 3:
                    arguments.Add("-rlogin");
                    break;
                case 4:
                    arguments.Add("-raw");
                    break;
                default:
                    arguments.Add("-ssh");
                    break;
            }

            // The descriptor is non-null here, because a null descriptor gives a null host and
            // returns above.
            string userName = descriptor.GetHostUserName(connection);
            if (!string.IsNullOrEmpty(userName))
            {
                arguments.Add("-l " + Quote(userName));
            }

            int port = descriptor.GetHostPort(connection);
            if (port > 0)
            {
                arguments.Add("-P " + port);
            }

            string password = descriptor.GetHostPassword(connection);
            // -pwfile is added only for sub-modes 1 and below. Sub-modes 2 to 4 get no password
            // file, and neither do other values that fall to the -ssh default.
            if (!string.IsNullOrEmpty(password) && connection.SubMode <= 1)
            {
                arguments.Add("-pwfile " + Quote(this.WriteTemporaryFile(password, ".pw")));
            }

            var key = connection.Putty;
            if (key.PrivateKeyType == PrivateKeyType.PrivateKeyFile && !string.IsNullOrEmpty(key.PrivateKeyFileName))
            {
                arguments.Add("-i " + Quote(VariableManager.ExpandVariables(key.PrivateKeyFileName)));
            }
            else if (key.PrivateKeyType == PrivateKeyType.PrivateKeyData && !string.IsNullOrEmpty(key.PrivateKeyData))
            {
                // Key data kept in the entry goes to a restricted temporary .ppk file, which is
                // deleted with the others.
                arguments.Add("-i " + Quote(this.WriteTemporaryFile(key.PrivateKeyData, ".ppk")));
            }

            arguments.Add(Quote(host));
            return string.Join(" ", arguments);
        }
    }
}
