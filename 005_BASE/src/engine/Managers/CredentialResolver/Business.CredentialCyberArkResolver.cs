/*
 * Logs into a vault web service through CyberArkManager, picks one account, and copies its
 * username, domain and password into the resolver. The account is chosen in one of three ways: by
 * the user from a list, by a stored account ID, or by a safe-name-and-keywords search that must
 * match exactly one account. InjectDynamicValue fills those selection fields from a connection's
 * dynamic value, and HasPromptForCredentials reports whether the list will be shown. A session
 * opened by Login is closed in a finally block. User cancellations leave as
 * UserCancelConnectionException, while other errors become false.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Kernel = Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialCyberArkResolver : CredentialResolver
    {
        public CredentialCyberArkResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                if (!Kernel.RegistrationService.IsSiteOrBetter(Kernel.RegistrationService.Serial))
                {
                    Kernel.UIService.ShowMessageWithAction(UIResources.FrmCyberArkInvalidLicense_WizardTitle, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense, UIResources.butHelp, (_, __) => System.Diagnostics.Process.Start("open", "https://api.vendor.example/Redirection/0bb2db38-23fe-46f8-8490-59368cacf186"));
                    CyberArkManager.LogInavalidLicenseError(Kernel.ConnectionService.FindConnection(owner.CredentialConnectionID));
                    return false;
                }

                // Never mode returns before any dialog or network call.
                if (this.CredentialResolveMode == CredentialResolveMode.Never)
                {
                    return false;
                }

                CredentialsConnection cred = credConnection.Credentials;

                string cyberArkUsername, cyberArkPassword;

                // With account settings and no stored username, the settings dialog is offered
                // only in AlwaysNew mode. Any other mode returns false without a message, and
                // cancelling the dialog also returns false.
                if (cred.CyberArkUseMyAccountSettings)
                {
                    if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkUsername))
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.AlwaysNew)
                        {
                            return false;
                        }

                        if (!Kernel.UIService.ShowCyberArkMyAccountSettings())
                        {
                            return false;
                        }
                    }

                    cyberArkUsername = Kernel.DataSourceService.UserSettings.CyberArkUsername;
                    cyberArkPassword = Kernel.DataSourceService.UserSettings.CyberArkPassword;
                }
                else
                {
                    cyberArkUsername = cred.CyberArkUsername;
                    cyberArkPassword = cred.CyberArkPassword;
                }

                // An empty virtual directory name falls back to "PasswordVault". The same value is
                // used for every later call, including logoff.
                var virtualDirectory = !string.IsNullOrEmpty(cred.CyberArkVirtualDirectoryName) ? cred.CyberArkVirtualDirectoryName : "PasswordVault";
                string sessionToken = null;

                try
                {
                    // A null token means the login failed; it is reported and converted to a
                    // cancellation. The finally block then skips logoff because no session exists.
                    sessionToken = CyberArkManager.Login(cred.CyberArkUrl, virtualDirectory, cred.CyberArkApiVersion, cred.CyberArkAuthenticationMode, cyberArkUsername, cyberArkPassword);

                    if (sessionToken == null)
                    {
                        Kernel.UIService.ShowMessage(MsgResources.CyberArkUnableToConnectToServer);
                        throw new UserCancelConnectionException();
                    }

                    var safeName = cred.CyberArkSafeName;
                    var keywords = cred.CyberArkKeywords;
                    var accountId = cred.CyberArkAccountID;

                    // List mode needs at least one safe. The account the user picks replaces any
                    // stored account ID, and closing the picker without a choice cancels the
                    // connection.
                    if (cred.CyberArkAlwaysPromptWithList)
                    {
                        var safes = CyberArkManager.GetSafes(cred.CyberArkUrl, virtualDirectory, sessionToken);
                        if (safes == null || safes.Length < 1)
                        {
                            Kernel.UIService.ShowErrorMessage(MsgResources.CyberArkNoSafeCouldBeFound);
                            throw new UserCancelConnectionException();
                        }

                        var account = Kernel.UIService.ShowSelectCyberArkAccount(safes, cred.CyberArkUrl, virtualDirectory, sessionToken);

                        if (account == null)
                        {
                            throw new UserCancelConnectionException();
                        }

                        accountId = account.ID;
                    }

                    // A known account ID is fetched directly; otherwise the safe name and keywords
                    // are searched. Example: a search that returns 0 or 2 accounts shows a message
                    // and cancels, and only a result of exactly 1 account is used.
                    if (!string.IsNullOrEmpty(accountId))
                    {
                        var account = CyberArkManager.GetAccount(cred.CyberArkUrl, virtualDirectory, sessionToken, accountId, cred.CyberArkDomainSearchMethod, cred.CyberArkDomainField, cred.CyberArkDomainCustomField);
                        this.UserName = account.Username;
                        this.Domain = account.Domain;
                        this.Password = CyberArkManager.GetAccountPassword(cred.CyberArkUrl, virtualDirectory, sessionToken, accountId);

                    }
                    else
                    {
                        var accounts = CyberArkManager.GetAccountsV9(cred.CyberArkUrl, virtualDirectory, sessionToken, safeName, keywords, cred.CyberArkDomainSearchMethod, cred.CyberArkDomainField, cred.CyberArkDomainCustomField);
                        if (accounts == null || accounts.Accounts == null || accounts.AccountCount < 1)
                        {
                            Kernel.UIService.ShowMessage(MsgResources.CyberArkNoAccountsCouldBeFound);
                            throw new UserCancelConnectionException();
                        }

                        if (accounts.AccountCount > 1)
                        {
                            Kernel.UIService.ShowMessage(MsgResources.CyberArkUnableToConnectMultipleCyberArkCredentialsWereFoundPleaseContactYourAdministrator);
                            throw new UserCancelConnectionException();
                        }

                        this.UserName = accounts.Accounts[0].Username;
                        this.Domain = accounts.Accounts[0].Domain;
                        this.Password = CyberArkManager.GetAccountPasswordV9(cred.CyberArkUrl, virtualDirectory, sessionToken, accounts.Accounts[0].AccountID);
                    }

                    // CanUseInsecure is cleared on success, before the finally block logs off.
                    CanUseInsecure = false;
                    return true;
                }
                finally
                {
                    // This runs after both success and throws, so the session is released even
                    // when the connection is cancelled partway through.
                    if (sessionToken != null)
                    {
                        CyberArkManager.Logoff(cred.CyberArkUrl, virtualDirectory, cred.CyberArkApiVersion, sessionToken);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Cancellations are rethrown so the caller aborts the connection. Every other
                // failure, such as a login or lookup error, is logged silently and returns false.
                if (Kernel.ErrorService.IsException<UserCancelConnectionException>(e))
                    throw;
                
                LogManager.LogSilentErrorWithoutErrorHandling(e);
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A non-empty dynamic value means the account was chosen in advance, so no prompt is
            // reported even in list mode.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return this.credentialsConnection.CyberArkAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            // After the empty check, this only adds the whitespace-only case: a value such as "  "
            // also injects nothing.
            if (string.IsNullOrWhiteSpace(dynamicValue))
            {
                return;
            }

            // Exactly two non-empty parts are read as safe name and keywords, so "Safe1||web"
            // gives Safe1 and web. Anything else becomes the account ID unchanged: "A||B||C"
            // splits into three parts, and "A||" drops its empty part and leaves one, so both are
            // stored whole as the ID.
            var split = dynamicValue.Split(new string[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (split.Length == 2)
            {
                credentialConnection.CyberArkSafeName = split[0];
                credentialConnection.CyberArkKeywords = split[1];
            }
            else
            {
                credentialConnection.CyberArkAccountID = dynamicValue;
            }
            // Injected values take the place of the picker, so list prompting is turned off in
            // both branches.
            credentialConnection.CyberArkAlwaysPromptWithList = false;
        }
    }
}
