using System;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>User names with a domain: "DOMAIN\user" or "user@domain".</summary>
    public static class DomainManager
    {
        public static bool ContainsDomain(string userName)
        {
            return !string.IsNullOrEmpty(userName) && (userName.IndexOf('\\') > 0 || userName.IndexOf('@') > 0);
        }

        /// <summary>The user name with the domain in front ("DOMAIN\user") when it has none.</summary>
        public static string EnsureDomain(string userName, string domain)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(domain) || ContainsDomain(userName))
            {
                return userName;
            }

            return domain + "\\" + userName;
        }

        public static string GetDomain(string userName)
        {
            return SplitDomainAndUserName(userName, out _, out string domain) ? domain : string.Empty;
        }

        /// <summary>The full name of a local account (from the system's user database); the user name when unknown.</summary>
        public static string GetUserFullName(string domain, string userName)
        {
            string name = TrimDomain(userName);
            try
            {
                const string passwd = "/etc/passwd";
                if (!string.IsNullOrEmpty(name) && File.Exists(passwd))
                {
                    string line = File.ReadLines(passwd).FirstOrDefault(l => l.StartsWith(name + ":", StringComparison.Ordinal));
                    string[] fields = line?.Split(':');
                    if (fields != null && fields.Length > 4)
                    {
                        string fullName = fields[4].Split(',')[0].Trim();
                        if (fullName.Length > 0)
                        {
                            return fullName;
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                LogManager.LogDebug(ex, false, false);
            }

            return name;
        }

        /// <summary>
        /// The user name as the entry sends it: with the "disabled" format as it is; otherwise, when the domain is given
        /// apart, without the domain written in the user name.
        /// </summary>
        public static string ReplaceDomain(string userName, string domain, string email, string upn, ConnectionUserNameFormat format)
        {
            if (string.IsNullOrEmpty(userName) || format == ConnectionUserNameFormat.Disabled)
            {
                return userName;
            }

            return !string.IsNullOrEmpty(domain) && ContainsDomain(userName) ? TrimDomain(userName) : userName;
        }

        public static bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain)
        {
            splitUserName = userName ?? string.Empty;
            splitDomain = string.Empty;
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            int slash = userName.IndexOf('\\');
            if (slash > 0)
            {
                splitDomain = userName.Substring(0, slash);
                splitUserName = userName.Substring(slash + 1);
                return true;
            }

            int at = userName.LastIndexOf('@');
            if (at > 0 && at < userName.Length - 1)
            {
                splitUserName = userName.Substring(0, at);
                splitDomain = userName.Substring(at + 1);
                return true;
            }

            return false;
        }

        public static string TrimDomain(string userName)
        {
            SplitDomainAndUserName(userName, out string user, out _);
            return user;
        }
    }
}
