/*
 * Supplies business-layer services: empty subclasses of the program's services, and classes that
 * pass the business-only interfaces on to static managers such as LogManager, SecurityManager,
 * UIManager and VariableManager. The certificate class builds decryption and validity checks on
 * FindCertificate, which reads the configured store without changing it. LinuxCredentialService
 * starts a secret-tool process for each call. Run quotes each argument, writes the secret on
 * standard input if one is given, and returns standard output only when the exit code is zero;
 * otherwise it returns null.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager
{
    // The services that ServiceInitializer hands to BusinessManager at start-up. Those of the program's own service
    // interfaces are the program's implementations; the business-only ones are written here over the managers.

    public class BusinessAddOnService : AddOnService
    {
    }

    /// <summary>
    /// Like the other empty subclasses here, this adds no members and uses its base service's
    /// behaviour unchanged.
    /// </summary>
    public class BusinessApplicationService : ApplicationService
    {
    }

    public class BusinessConnectionService : ConnectionService
    {
    }

    public class BusinessDataSourceService : DataSourceService
    {
    }

    public class BusinessLocalizationService : LocalizationService
    {
    }

    public class BusinessOpenedConnectionService : OpenedConnectionService
    {
    }

    public class BusinessOptionService : OptionService
    {
    }

    public class BusinessProfilerService : ProfileService
    {
    }

    public class BusinessSecurityProviderService : SecurityProviderService
    {
    }

    /// <summary>
    /// Internal, unlike its neighbours, so only code in this assembly can use it.
    /// </summary>
    internal class BusinessSupportService : SupportService
    {
    }

    /// <summary>Certificates of the certificate security provider, from the user's or the machine's store.</summary>
    public class BusinessCertificateService : ICertificateService
    {
        /// <summary>
        /// nameof keeps the service name in step with the class name if the class is renamed.
        /// </summary>
        public string ServiceName => nameof(BusinessCertificateService);

        public byte[] DecryptData(byte[] data, X509Certificate2 certificate)
        {
            // Missing input gives null instead of an exception.
            if (data == null || certificate == null)
            {
                return null;
            }

            // GetRSAPrivateKey gives null when the certificate has no RSA private key, and the
            // using block disposes the key object afterwards.
            using (RSA rsa = certificate.GetRSAPrivateKey())
            {
                if (rsa == null)
                {
                    throw new CryptographicException("The certificate has no RSA private key.");
                }

                // Data must have been encrypted with the matching public key and OAEP SHA-1
                // padding; otherwise Decrypt throws CryptographicException.
                return rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA1);
            }
        }

        public X509Certificate2 FindCertificate(CertificateSecurityProviderConfiguration configuration)
        {
            if (configuration == null || string.IsNullOrWhiteSpace(configuration.Thumbprint))
            {
                return null;
            }

            // Keeps only hex digits, so a thumbprint pasted as "AB:CD 12" is searched as "ABCD12".
            string thumbprint = new string(configuration.Thumbprint.Where(Uri.IsHexDigit).ToArray());
            using (var store = new X509Store(configuration.StoreName, configuration.StoreLocation))
            {
                try
                {
                    // OpenExistingOnly stops a missing store from being created; if the store
                    // cannot be opened, the method returns null instead of throwing.
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                }
                catch (CryptographicException)
                {
                    return null;
                }

                // validOnly is false, so expired or untrusted certificates are found too;
                // IsValidateCertificate checks dates separately, and the first match wins.
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return found.Count > 0 ? found[0] : null;
            }
        }

        public bool IsValidateCertificate(CertificateSecurityProviderConfiguration configuration)
        {
            X509Certificate2 certificate = this.FindCertificate(configuration);
            // A certificate without a private key cannot decrypt, so it counts as invalid even if
            // its dates are current.
            if (certificate == null || !certificate.HasPrivateKey)
            {
                return false;
            }

            // Local time is used because X509Certificate2 reports NotBefore and NotAfter in local
            // time.
            DateTime now = DateTime.Now;
            return certificate.NotBefore <= now && now <= certificate.NotAfter;
        }
    }

    /// <summary>Dates as the user's culture writes them.</summary>
    public class BusinessFormatService : IBusinessFormatService
    {
        public string FormatDate(DateTime date)
        {
            // "d" is the culture's short date pattern, so the time part is dropped.
            return date.ToString("d", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Images of the business objects, from the built-in image set.</summary>
    public class BusinessImageService : IBusinessImageService
    {
        public IImage GetRepositoryPrivateVaultImage(int size)
        {
            // Sizes up to 16 get the small SVG and larger sizes the large one; for example, 24
            // gives the large image.
            return size <= 16
                ? ImageResources.GetSvgSmallImage(SvgNames.PrivateVaultRepository)
                : ImageResources.GetSvgLargeImage(SvgNames.PrivateVaultRepository);
        }
    }

    /// <summary>The business classes' errors go to the program's log.</summary>
    public class BusinessLogService : IBusinessLogService
    {
        public void LogError(Exception exception)
        {
            if (exception != null)
            {
                LogManager.LogError(exception);
            }
        }

        /// <summary>
        /// Message and exception are written as two separate log entries, and either may be absent.
        /// </summary>
        public void LogError(string message, Exception exception = null)
        {
            if (!string.IsNullOrEmpty(message))
            {
                LogManager.LogError(message);
            }

            if (exception != null)
            {
                LogManager.LogError(exception);
            }
        }

        public void LogError(string title, string message)
        {
            // Title "Sync" and message "failed" give "Sync: failed"; an empty title logs the
            // message alone.
            LogManager.LogError(string.IsNullOrEmpty(title) ? message : title + ": " + message);
        }
    }

    public class BusinessRepositoryService : IBusinessRepositoryService
    {
        public Guid NoneRepositoryID => RepositoryManager.NoneRepositoryID;
    }

    /// <summary>Password strength (0-100) by the zxcvbn estimate.</summary>
    public class BusinessSecurityScoreService : IBusinessSecurityScoreService
    {
        public int GetScore(string password)
        {
            return PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
        }
    }

    /// <summary>Encryption of the program, and the current user's rights on entries.</summary>
    public class BusinessSecurityService : EncryptionService, IBusinessSecurityService
    {
        public bool AllowRevealPassword(Connection connection)
        {
            return SecurityManager.AllowRevealPassword(connection);
        }
    }

    public class BusinessUIService : IBusinessUIService
    {
        public void ShowErrorMessage(string message)
        {
            UIManager.ShowErrorMessage(message);
        }
    }

    public class BusinessVariableService : IBusinessVariableService
    {
        public string ExpandVariables(string text, Connection connection)
        {
            // Without a connection only global variables are expanded; with one, the connection's
            // own values are used through FormatAddhoc.
            return connection == null ? VariableManager.ExpandVariables(text) : VariableManager.FormatAddhoc(text, false, connection);
        }
    }

    /// <summary>
    /// Passwords kept in the desktop's key ring (Secret Service), through libsecret's command-line tool (secret-tool,
    /// Debian package libsecret-tools): the item whose "service" attribute is the key.
    /// </summary>
    public class LinuxCredentialService : IBusinessCredentialService
    {
        /// <summary>
        /// Each password is the key-ring item whose attribute pair is service = key.
        /// </summary>
        private const string ServiceAttribute = "service";

        public string GetPassword(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // Null covers both a missing tool and a non-zero exit, such as when no item matches.
            string output = Run(null, "lookup", ServiceAttribute, key);
            if (output == null)
            {
                return null;
            }

            // secret-tool prints the secret as it was stored (no trailing newline is added when storing from stdin).
            return output.EndsWith("\n", StringComparison.Ordinal) ? output.Substring(0, output.Length - 1) : output;
        }

        public void SetPassword(string key, string password)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // An empty password deletes the item instead of storing an empty secret.
            if (string.IsNullOrEmpty(password))
            {
                Run(null, "clear", ServiceAttribute, key);
                return;
            }

            // The secret goes on standard input so it is not in the argument list, and the label
            // repeats the key; a failed store is not reported to the caller.
            Run(password, "store", "--label=" + key, ServiceAttribute, key);
        }

        // Quotes one argument as the command-line parser splits it: backslashes are doubled only before a quote.
        private static string Quote(string argument)
        {
            var quoted = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // Backslashes before a quote are doubled and one more escapes the quote: a\"b
                    // becomes a\\\"b inside the quotes.
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes not followed by a quote are written unchanged.
                    quoted.Append('\\', backslashes);
                }

                backslashes = 0;
                quoted.Append(c);
            }

            // Trailing backslashes are doubled so they do not escape the closing quote: dir\
            // becomes "dir\\".
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }

        private static string Run(string input, params string[] arguments)
        {
            var start = new ProcessStartInfo("secret-tool", string.Join(" ", arguments.Select(Quote)))
            {
                // Standard streams can only be redirected when UseShellExecute is false.
                UseShellExecute = false,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };
            try
            {
                using (Process process = Process.Start(start))
                {
                    if (input != null)
                    {
                        process.StandardInput.Write(input);
                        // Closing standard input tells secret-tool the secret has ended; without
                        // this it would keep waiting for input.
                        process.StandardInput.Close();
                    }

                    // Output is read to the end before waiting, so the child cannot block on a
                    // full output pipe.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(30000);
                    // If the process has not exited after 30 seconds, or exits with an error, the
                    // result is null.
                    return process.HasExited && process.ExitCode == 0 ? output : null;
                }
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException || ex is IOException)
            {
                // A missing executable (Win32Exception) or a broken pipe is logged only at debug
                // level, so callers just see no password.
                LogManager.LogDebug("Keyring: secret-tool is not available: " + ex.Message);
                return null;
            }
        }
    }
}
