/*
 * Supports SSH sessions built on the Rebex library by keeping a per-host store of known server
 * fingerprints, building login credentials and loading private keys. Fingerprints live in an XML
 * file under the local application directory. Every lookup or save reloads the whole file, and
 * every save rewrites it in full, so nothing is cached between calls. GetCredential and
 * GetPrivateKey return null when the user cancels or a key cannot be opened, after showing any
 * error themselves.
 */
using System.IO;
using Rebex.Net;
using System.Text;
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Properties;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Credentials;
using PassMan;
using Daldevel.RemoteDesktopManager;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RebexHelper
    {
        /// <summary>
        /// Stored form of one known host fingerprint. Only Host and the encrypted SafeFingerprint
        /// are serialized; Fingerprint is a plaintext view computed on each access.
        /// </summary>
        public class SSHFingerprint
        {
            private static string Key()
            {
                return "<FINGERPRINT_ENCRYPTION_KEY>";
            }

            /// <summary>
            /// Kept out of the XML so the plaintext is not written to the file. Reads decrypt
            /// SafeFingerprint and writes encrypt into it, both with the key from Key(). A null or
            /// empty value maps to an empty string instead of being encrypted.
            /// </summary>
            [XmlIgnore]
            public string Fingerprint
            {
                get
                {
                    if (string.IsNullOrEmpty(SafeFingerprint))
                        return string.Empty;

                    return EncryptionService.DecryptBasic(SafeFingerprint, Key());
                }
                set
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        SafeFingerprint = string.Empty;
                        return;
                    }

                    SafeFingerprint = EncryptionService.EncryptBasic(value, Key());
                }
            }

            public string Host { get; set; }

            public string SafeFingerprint { get; set; }
        }

        private const string FINGERPRINT_FILENAME = "SSHFingerprints.xml";

        /// <summary>
        /// Returns whether the connection may proceed. An unknown host gets a warning prompt, a
        /// stored host with a different fingerprint gets an error prompt, and a matching
        /// fingerprint returns true with no prompt.
        /// </summary>
        public static bool CheckFingerprint(string host, string fingerprint)
        {
            SSHFingerprint savedFingerprint = GetSSHFingerprint(host);

            if (savedFingerprint == null)
            {
                string message = string.Format(MsgResources.SSHCheckFingerPrintWarning, host, fingerprint);
                var result =  UIService.ShowYesNoCancelWarningMessage(message);

                if (result == DialogResult.Yes)
                {
                    SaveSSHFingerprint(host, fingerprint);
                }

                // Yes stores the fingerprint and returns true, Cancel returns true without storing
                // it, and only No returns false.
                return !(result == DialogResult.No);
            }
            else
            {
                // This comparison is exact and case-sensitive on the decrypted text, unlike the
                // host lookup.
                if (savedFingerprint.Fingerprint != fingerprint)
                {
                    string message = string.Format(MsgResources.SSHCheckFingerPrintError, host, savedFingerprint.Fingerprint, fingerprint);
                    var result = UIService.ShowYesNoCancelErrorMessage(message);

                    if (result == DialogResult.Yes)
                    {
                        SaveSSHFingerprint(host, fingerprint);
                    }

                    return !(result == DialogResult.No);
                }

                return true;

            }
        }

        public static bool ExecuteTerminalsScript(Connection connection, string[] scriptLines)
        {
            return false;
        }

        /// <summary>
        /// Builds a credential from the given login and password. When alwaysAskPassword is set,
        /// the login dialog's user name and password replace both values, and cancelling the dialog
        /// returns null.
        /// </summary>
        public static SSHCredential GetCredential(string loginName, string passWord, bool alwaysAskPassword)
        {
            SSHCredential credential = new SSHCredential();
            credential.LoginName = loginName;
            credential.Password = passWord;

            if (alwaysAskPassword)
            {
                var result = UIService.ShowSshLogin(loginName);

                if (result.Cancel)
                {
                    return null;
                }

                credential.LoginName = result.UserName;
                credential.Password = result.Password;
            }

            return credential;
        }

        /// <summary>
        /// Loads a key either from a file or from in-memory key text. Non-empty privateKeyData
        /// always takes precedence, and the file path is used only when the data is empty. With
        /// both empty the result is null and no message is shown.
        /// </summary>
        public static Rebex.Net.SshPrivateKey GetPrivateKey(string privateKeyFilename, string privateKeyData,
            string privateKeyPassphrase)
        {
            if (!string.IsNullOrEmpty(privateKeyFilename) && string.IsNullOrEmpty(privateKeyData))
            {
                if (!File.Exists(privateKeyFilename))
                {
                    UIService.ShowErrorMessage(MsgResources.PrivateKeyFileDoesNotExist, false);
                    return null;
                }

                // First tries the supplied passphrase. If that fails and a passphrase was given,
                // the error is shown and null is returned. If none was given, the exception is
                // swallowed and the resolver is asked for one.
                try
                {
                    return new SshPrivateKey(privateKeyFilename, privateKeyPassphrase);
                }
                catch (Exception)
                {
                    if (!string.IsNullOrEmpty(privateKeyPassphrase))
                    {
                        UIService.ShowErrorMessage(MsgResources.InvalidPassphrase, false);

                        return null;
                    }
                }

                // Here the resolver is keyed by the file name. If its passphrase also fails,
                // RemoveDatabase is called for the same key before null is returned.
                string passphrase = PassphrasePrivateKeyResolver.GetPassPhrase(privateKeyFilename);
                if (!string.IsNullOrEmpty(passphrase))
                {
                    try
                    {
                        return new SshPrivateKey(privateKeyFilename, passphrase);
                    }
                    catch (Exception)
                    {
                        UIService.ShowErrorMessage(MsgResources.InvalidPassphrase, false);

                        PassphrasePrivateKeyResolver.RemoveDatabase(privateKeyFilename);
                        return null;
                    }
                }
                else
                {
                    UIService.ShowErrorMessage(MsgResources.PassphraseWasntEntered, false);
                    return null;
                }
            }
            else if (!string.IsNullOrEmpty(privateKeyData))
            {
                try
                {
                    // The key text is converted to bytes with ASCII encoding, so any non-ASCII
                    // characters are replaced before parsing.
                    return new SshPrivateKey(new ASCIIEncoding().GetBytes(privateKeyData), privateKeyPassphrase);
                }
                catch (Exception)
                {
                    if (!string.IsNullOrEmpty(privateKeyPassphrase))
                    {
                        UIService.ShowErrorMessage(MsgResources.InvalidPassphrase, false);

                        return null;
                    }
                }

                // Same fallback as the file branch, but the resolver and RemoveDatabase are keyed
                // by the key text itself.
                string passphrase = PassphrasePrivateKeyResolver.GetPassPhrase(privateKeyData);
                if (!string.IsNullOrEmpty(passphrase))
                {
                    try
                    {
                        return new SshPrivateKey(new ASCIIEncoding().GetBytes(privateKeyData), passphrase);
                    }
                    catch (Exception)
                    {
                        UIService.ShowErrorMessage(MsgResources.InvalidPassphrase, false);

                        PassphrasePrivateKeyResolver.RemoveDatabase(privateKeyData);
                        return null;
                    }
                }
                else
                {
                    UIService.ShowErrorMessage(MsgResources.PassphraseWasntEntered, false);
                    return null;
                }
            }

            return null;
        }

        public static bool IsTerminalScriptSupported(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Linear scan that compares host names case-insensitively via ToUpper. The first matching
        /// entry wins, and null means the host was never recorded.
        /// </summary>
        private static SSHFingerprint GetSSHFingerprint(string host)
        {
            var fingerprints = LoadSSHFingerprints();

            foreach (SSHFingerprint fingerprint in fingerprints)
            {
                if (fingerprint.Host.ToUpper() == host.ToUpper())
                {
                    return fingerprint;
                }
            }

            return null;
        }

        private static SSHFingerprint[] LoadSSHFingerprints()
        {
            string filename = FileUtils.Combine(FileService.LocalApplicationDirectory, FINGERPRINT_FILENAME);
            // A missing file is treated as an empty store, so the first save creates it.
            if (File.Exists(filename))
            {
                return (SSHFingerprint[])SerializationManager.LoadObjectFromFile(filename, typeof(SSHFingerprint[]));
            }

            return new SSHFingerprint[0];
        }

        /// <summary>
        /// Updates the first entry whose host matches case-insensitively, re-encrypting through the
        /// Fingerprint setter; otherwise it appends a new entry. Either way, the whole array is
        /// written back.
        /// </summary>
        private static void SaveSSHFingerprint(string host, string fingerprint)
        {
            var fingerprints = LoadSSHFingerprints();
            for (int i = 0; i < fingerprints.Length; i++)
            {
                if (fingerprints[i].Host.ToUpper() == host.ToUpper())
                {
                    fingerprints[i].Fingerprint = fingerprint;
                    SaveSSHFingerprints(fingerprints);
                    return;
                }
            }

            var list = new System.Collections.Generic.List<SSHFingerprint>(fingerprints);
            SSHFingerprint newFingerprint = new SSHFingerprint();
            newFingerprint.Host = host;
            newFingerprint.Fingerprint = fingerprint;
            list.Add(newFingerprint);

            SaveSSHFingerprints(list.ToArray());
        }

        private static void SaveSSHFingerprints(SSHFingerprint[] data)
        {
            SerializationManager.SaveObjectToFile(FileUtils.Combine(FileService.LocalApplicationDirectory, FINGERPRINT_FILENAME), data);
        }

        public class SSHCredential
        {
            public string LoginName { get; set; }
            public string Password { get; set; }
        }
    }
}
