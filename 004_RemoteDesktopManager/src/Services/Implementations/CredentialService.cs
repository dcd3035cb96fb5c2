using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Credentials kept outside the data source. The system's credential store is the desktop key ring (Secret
    /// Service, through the secret-tool command): an entry is stored with the attributes "service" (the entry name)
    /// and "username". The AuthAnvil Password Server is an outside host this edition has no client for.
    /// </summary>
    public class CredentialService : ICredentialService
    {
        public string ServiceName => nameof(CredentialService);

        public bool Read(string entry, out string userName, out string password)
        {
            userName = string.Empty;
            password = string.Empty;
            if (string.IsNullOrWhiteSpace(entry))
            {
                return false;
            }

            string found = Run("search", "service " + Quote(entry));
            if (string.IsNullOrEmpty(found))
            {
                return false;
            }

            foreach (string line in found.Split('\n'))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("attribute.username", StringComparison.Ordinal))
                {
                    userName = trimmed.Substring(trimmed.IndexOf('=') + 1).Trim();
                }
                else if (trimmed.StartsWith("secret", StringComparison.Ordinal))
                {
                    password = trimmed.Substring(trimmed.IndexOf('=') + 1).Trim();
                }
            }

            return !string.IsNullOrEmpty(password);
        }

        /// <summary>The AuthAnvil Password Server cannot be reached from this edition: the user is told and no credentials are returned.</summary>
        public ResolvePasswordResult ResolveAuthAnvil(CredentialsConnection credentialsConnection)
        {
            var result = new ResolvePasswordResult();
            if (credentialsConnection != null)
            {
                LogManager.LogDebug("AuthAnvil Password Server " + credentialsConnection.AuthAnvilPasswordServerWebUrl + ": no client in this edition", DebugLevel.Info);
                Kernel.UIService.ShowErrorMessage(MsgResources.TheAuthAnvilPasswordServerCouldNotBeReached);
            }

            return result;
        }

        private static string Run(string command, string arguments)
        {
            try
            {
                var start = new ProcessStartInfo("secret-tool", command + " --all " + arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit(10000);
                    return process.ExitCode == 0 ? output : string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return string.Empty;
            }
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
