/*
 * Holds a credential in memory: user name, domain and credential entry id as plain strings, with
 * the password converted to a SecureString at construction.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Security;

    using Daldevel.Utils;

    public class InMemoryCredential
    {
        #region Constructors and Destructors
        public InMemoryCredential(string username, string domain, string password, string credentialConnectionID)
        {
            this.InMemoryUsername = username;
            this.InMemoryDomain = domain;
            // Only the password is converted; this class keeps no copy of the plain password
            // string passed in.
            this.InMemoryPassword = StringUtils.ToSecureString(password);
            this.CredentialConnectionID = credentialConnectionID;
        }
        #endregion

        #region Public Properties
        public string CredentialConnectionID { get; set; }

        public string InMemoryDomain { get; set; }

        public SecureString InMemoryPassword { get; set; }

        public string InMemoryUsername { get; set; }
        #endregion
    }
}
