/*
 * Resolves a credential entry's user name, domain and password by signing in to the password
 * server the entry points to and fetching the referenced credential entry. The account for the
 * sign-in comes either from the user's own stored account settings or from the entry itself, which
 * may prompt for the password. Every failure returns false, from an unreadable id to a missing
 * entry. An error message is shown for most failures, but not when the user cancels or a needed
 * prompt is not possible.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The credentials of a credential entry of a vault of a Daldevel Password Server (by its id).</summary>
    public class CredentialDPSResolver : CredentialResolver
    {
        public CredentialDPSResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Image)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credential = credConnection.Credentials;
            // The stored id must parse as a Guid; an empty or malformed id stops here with an
            // error.
            if (!Guid.TryParse(credential.DPSCredentialId, out Guid credentialId))
            {
                this.ShowErrorMessage(MsgResources.CredentialIsRequired);
                return false;
            }

            // The server is reached as the entry's settings view reaches it (DPSCredentialSettingsView.SetupDataSource).
            var dataSource = new RDMSConnectionDataSource
            {
                Server = credential.DPSServer,
                UseAzureADAuthentication = credential.DPSUseAzureADAuthentication,
                UseWindowsAuthentication = credential.DPSUseWindowsAuthentication && credential.DPSUseMyAccountSettings,
                CanShowOffline = false,
            };

            if (credential.DPSUseMyAccountSettings)
            {
                // When the stored user name or password is missing, RestApi mode cannot show a
                // dialog and fails. Otherwise the account settings dialog is shown, and a false
                // return ends resolution. The settings are read again below, after the dialog.
                if ((string.IsNullOrEmpty(DataSourceService.UserSettings.DPSUsername) || string.IsNullOrEmpty(DataSourceService.UserSettings.DPSPassword))
                    && (this.CredentialResolveMode == CredentialResolveMode.RestApi || !UIService.ShowDPSMyAccountSettings()))
                {
                    return false;
                }

                dataSource.UserName = DataSourceService.UserSettings.DPSUsername;
                dataSource.Password = DataSourceService.UserSettings.DPSPassword;
            }
            else
            {
                // An entry that always asks for the password cannot prompt in RestApi mode.
                if (credential.DPSAlwaysAskPassword && this.CredentialResolveMode == CredentialResolveMode.RestApi)
                {
                    return false;
                }

                dataSource.UserName = credential.DPSUsername;
                dataSource.Password = credential.DPSAlwaysAskPassword ? UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_DPS) : credential.DPSPassword;
            }

            CredentialEntryDetails details;
            try
            {
                // Login(true) must succeed before the lookup. An exception recognised as a user
                // cancellation returns false silently; other errors are logged and shown.
                dataSource.Login(true);
                details = dataSource.GetCredentialEntryDetails(credentialId);
            }
            catch (Exception exception)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(exception))
                {
                    return false;
                }

                LogManager.LogError("Daldevel Password Server: " + exception.Message);
                this.ShowErrorMessage(MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + exception.Message);
                return false;
            }

            if (details == null)
            {
                this.ShowErrorMessage(MsgResources.CredentialNotFound);
                return false;
            }

            // On success, the resolver's own UserName, Domain and Password hold the result for the
            // caller.
            this.UserName = details.UserName;
            this.Domain = details.Domain;
            this.Password = details.Password;
            return true;
        }
    }
}
