/*
 * Checks a password by running the unix_chkpwd helper as the current user and passing the password
 * on its standard input. An empty password, another user's name, a missing helper, a failure to
 * start or a nonzero exit code all give false.
 */
using System;
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Checks the password of the system account running the program (the lock "with the system password"), with
    /// PAM's unix_chkpwd helper, which only checks the password of the calling user.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private static readonly string[] Helpers = { "/sbin/unix_chkpwd", "/usr/sbin/unix_chkpwd" };

        public string ServiceName => nameof(AuthenticationService);

        public bool AuthenticateUser(string user, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            string name = string.IsNullOrEmpty(user) ? Environment.UserName : user;
            int slash = name.LastIndexOf('\\');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }

            if (!string.Equals(name, Environment.UserName, StringComparison.Ordinal))
            {
                return false;
            }

            string helper = Array.Find(Helpers, File.Exists);
            if (helper == null)
            {
                LogManager.LogDebug("unix_chkpwd not found: the system password cannot be checked", DebugLevel.Info);
                return false;
            }

            try
            {
                var start = new ProcessStartInfo(helper, name + " nullok") { UseShellExecute = false, RedirectStandardInput = true, CreateNoWindow = true };
                using (Process process = Process.Start(start))
                {
                    // The password goes in followed by a NUL terminator, and the input is closed
                    // so the helper sees its end.
                    process.StandardInput.Write(password + "\0");
                    process.StandardInput.Close();
                    // Waits at most 10 seconds; a helper still running then counts as a failed
                    // check.
                    return process.WaitForExit(10000) && process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }
    }
}
