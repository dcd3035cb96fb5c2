using System;
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.CredentialResolverTypeDescriptors.Resolvers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Credentials kept outside the data source. The system keyring is read through libsecret's command-line tool
    /// (secret-tool, Debian package libsecret-tools): the entry is the item whose "service" attribute is the entry
    /// name, its secret the password and its "username" (or "user", "account") attribute the user name.
    /// AuthAnvil Password Server is an outside vault that this build cannot reach. This is the implementation of
    /// ICredentialService to register at start-up.
    /// </summary>
    public class KeyringCredentialService : ICredentialService
    {
        public string ServiceName => "CredentialService";

        public bool Read(string entryName, out string userName, out string password)
        {
            userName = null;
            password = null;
            if (string.IsNullOrWhiteSpace(entryName))
            {
                return false;
            }

            string output;
            try
            {
                var start = new ProcessStartInfo("secret-tool", "search --unlock service \"" + entryName.Replace("\"", "\\\"") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (var process = Process.Start(start))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(30000);
                }
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException || ex is IOException)
            {
                LogManager.LogDebug("Keyring: secret-tool is not available: " + ex.Message);
                return false;
            }

            string found = null, user = null;
            foreach (var raw in output.Split('\n'))
            {
                var line = raw.TrimEnd('\r');
                if (line.StartsWith("[", StringComparison.Ordinal) && found != null)
                {
                    break; // the first matching item only
                }

                var equal = line.IndexOf(" = ", StringComparison.Ordinal);
                if (equal < 0)
                {
                    continue;
                }

                var key = line.Substring(0, equal).Trim();
                var value = line.Substring(equal + 3);
                if (key == "secret")
                {
                    found = value;
                }
                else if (user == null && (key == "attribute.username" || key == "attribute.user" || key == "attribute.account"))
                {
                    user = value;
                }
            }

            if (found == null)
            {
                return false;
            }

            userName = user ?? string.Empty;
            password = found;
            return true;
        }

        public ResolvePasswordResult ResolveAuthAnvil(CredentialsConnection credentialsConnection)
        {
            var account = AuthAnvilPasswordServerResolver.GetCredential(credentialsConnection);
            if (account == null)
            {
                return new ResolvePasswordResult { Result = false };
            }

            var server = credentialsConnection?.AuthAnvilPasswordServerWebUrl;
            LogManager.LogError("AuthAnvil Password Server service (" + server + ") not available: this build has no connection to it.");
            Kernel.UIService.ShowErrorMessage(string.Format(Properties.MsgResources.UnableToRetrieveXCredentials, "AuthAnvil Password Server"), false);
            return new ResolvePasswordResult { Result = false };
        }
    }
}
