/*
 * Resolves the credential for the AuthAnvil password server from a connection's settings. It uses
 * the stored settings directly, or else shows a dialog and returns what the user entered there.
 * When the connection uses the per-user account settings, changed dialog values are written back
 * to the user settings and saved. A separate class carries a resolved domain, user name and
 * password together with the password's identifier and name.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using System;

namespace Daldevel.RemoteDesktopManager.Business.CredentialResolverTypeDescriptors.Resolvers
{
    /// <summary>
    /// Holds the result of resolving one password: the domain, user name and password text, plus
    /// the identifier and name of the password they came from.
    /// </summary>
    public class AuthAnvilPasswordServerResolvedEntry
    {
        public AuthAnvilPasswordServerResolvedEntry(string domain, string password, string userName, Guid passwordGuid, string passwordName)
        {
            this.Domain = domain;
            this.Password = password;
            this.UserName = userName;
            this.PasswordGuid = passwordGuid;
            this.PasswordName = passwordName;
        }

        public string Domain { get; set; }

        public string Password { get; set; }

        public Guid PasswordGuid { get; set; }

        public string PasswordName { get; set; }

        public string UserName { get; set; }
    }

    public static class AuthAnvilPasswordServerResolver
    {
        /// <summary>
        /// Returns null when the connection is null or the dialog yields no credential; otherwise
        /// returns a credential built from stored values or from the dialog.
        /// </summary>
        public static AuthAnvilPasswordServerCredential GetCredential(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection == null)
                return null;

            // The stored values are used without any dialog only when prompting is off and a user
            // name is present; an empty user name forces the dialog even with prompting off.
            if (!credentialsConnection.PromptForPassword && !string.IsNullOrEmpty(credentialsConnection.AuthAnvilPasswordServerUsername))
            {
                return new AuthAnvilPasswordServerCredential(credentialsConnection.AuthAnvilPasswordServerOrganizationID,
                    credentialsConnection.AuthAnvilPasswordServerUsername,
                    credentialsConnection.AuthAnvilPasswordServerPassword,
                    credentialsConnection.AuthAnvilPasswordServerListMode,
                    credentialsConnection.AuthAnvilPasswordServerPrivateVaultKey);
            }

            // A null result from the dialog is passed straight back to the caller, and no settings
            // are touched.
            AuthAnvilPasswordServerCredential authAnvilPasswordServerCredential = UIService.ShowAuthAnvilPasswordServerMyAccountSettings(credentialsConnection);
            if (authAnvilPasswordServerCredential == null)
                return null;

            // User settings are only rewritten when the connection opts into the account settings
            // and at least one of the five fields differs, so an unchanged dialog causes no save.
            if (credentialsConnection.UseMyAccountSettings &&
               (DataSourceService.UserSettings.AuthAnvilPasswordServerOrganizationID != authAnvilPasswordServerCredential.OrganizationID ||
               DataSourceService.UserSettings.AuthAnvilPasswordServerUsername != authAnvilPasswordServerCredential.UserName ||
               DataSourceService.UserSettings.AuthAnvilPasswordServerPassword != authAnvilPasswordServerCredential.Password ||
               DataSourceService.UserSettings.AuthAnvilPasswordServerListMode != authAnvilPasswordServerCredential.ListMode ||
               DataSourceService.UserSettings.AuthAnvilPasswordServerPrivateVaultKey != authAnvilPasswordServerCredential.PrivateVaultKey))
            {
                DataSourceService.UserSettings.AuthAnvilPasswordServerOrganizationID = authAnvilPasswordServerCredential.OrganizationID;
                DataSourceService.UserSettings.AuthAnvilPasswordServerUsername = authAnvilPasswordServerCredential.UserName;
                DataSourceService.UserSettings.AuthAnvilPasswordServerPassword = authAnvilPasswordServerCredential.Password;
                DataSourceService.UserSettings.AuthAnvilPasswordServerPrivateVaultKey = authAnvilPasswordServerCredential.PrivateVaultKey;
                DataSourceService.UserSettings.AuthAnvilPasswordServerListMode = authAnvilPasswordServerCredential.ListMode;
                // All five fields are assigned before this single save, so the saved settings hold
                // the full dialog result.
                DataSourceService.SaveUserSettings();
            }

            return authAnvilPasswordServerCredential;
        }
    }
}
