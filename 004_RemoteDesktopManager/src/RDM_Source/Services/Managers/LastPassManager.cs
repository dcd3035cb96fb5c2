/*
 * Opens a LastPass vault for a stored credentials connection and keeps it in one static field, so
 * callers can list its accounts and look one up by id. Init and SelectLastPassEntry go through
 * GetVault, then Process, which asks for the master password when needed, then
 * GetVaultUsingSession, which calls Vault.Open with a nested IUi implementation that shows this
 * application's two-factor dialogs. A two-factor cancel reaches the caller as
 * UserCancelConnectionException. Other failures show an error and leave the vault null. Per-device
 * trust tokens are created once per username and saved in options, so later logins can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.LastPass;
using PasswordManagerAccess.LastPass.Ui;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Manager to do all operations related to LastPass
    /// </summary>
    public static class LastPassManager
    {
        private const string DebugPrefix = "LastPassManager.";

        /// <summary>
        /// True only after a successful open. A failed Init assigns null here, so
        /// SelectLastPassEntry will retry Init on its next call.
        /// </summary>
        public static bool IsInitialized => vault != null;

        /// <summary>
        /// Shared by every caller and overwritten by both Init and Process, so only the most
        /// recently opened account's vault is visible.
        /// </summary>
        private static Vault vault = null;

        /// <summary>
        /// Keyed by LastPass account name. GetVault removes the entry for an account whose open
        /// fails.
        /// </summary>
        private static readonly Dictionary<string, Vault> vaultCache = new Dictionary<string, Vault>();

        /// <summary>
        /// Returns null rather than an empty sequence when no vault is open, and
        /// SelectLastPassEntry treats that null as failure.
        /// </summary>
        public static IEnumerable<Account> AccountList()
        {
            if (vault == null)
                return null;

            return vault.Accounts;
        }

        /// <summary>
        /// Returns the saved trust token for this username, or creates and saves one on first use,
        /// so the same device identity is sent on every later login. Example: two GUIDs in "N" form
        /// give 32 + 32 = 64 hex characters, which are cut to the first 45.
        /// </summary>
        public static string GetLastPassTrustToken(string username)  
            {
                var token = OptionManager.OptionExtension.GetLastPassTwoFactorTrustToken(username);
                if (string.IsNullOrEmpty(token))
                {
                    var guid = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                    guid = guid.ToLowerInvariant();
                    guid = guid.Substring(0, 45);
                    OptionManager.OptionExtension.AddLastPassTrustDeviceToken(username, guid);
                    token = guid;
                }

                return token;
            }

        /// <summary>
        /// Answers the library's two-factor callbacks by showing this application's dialogs. Every
        /// non-cancel result it returns asks to remember the device whenever trustMode is anything
        /// but None.
        /// </summary>
        [Obfuscation]
        private class LastPassUI : IUi, IDuoUi
        {
            private readonly LastPassTwoFactorAuthenticationTrustMode trustMode;

            public LastPassUI(LastPassTwoFactorAuthenticationTrustMode trustMode)
            {
                this.trustMode = trustMode;
            }

            public OobResult ApproveDuo() => AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode.DuoMobile);

            public OobResult ApproveLastPassAuth() => AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode.LastPassAuthenticator);

            /// <summary>
            /// Returns null on cancel. Otherwise the chosen device and factor come straight from
            /// the dialog.
            /// </summary>
            public DuoChoice ChooseDuoFactor(DuoDevice[] devices)
            {
                var result = UIService.ShowPasswordManagerAccessDuo2FA(devices, true, false, true);

                if (result.Canceled)
                {
                    return null;
                }

                return new DuoChoice(result.DuoDevice, result.DuoFactor, trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
            }

            /// <summary>
            /// Reuses the passcode dialog in DuoMobile mode and hands back only its passcode text.
            /// </summary>
            public string ProvideDuoPasscode(DuoDevice device) => ProvidePasscode(PasswordManagerAccessTwoFactorMode.DuoMobile, false).Passcode;

            public OtpResult ProvideGoogleAuthPasscode() => ProvidePasscode(PasswordManagerAccessTwoFactorMode.GoogleAuthenticator, false);

            public OtpResult ProvideMicrosoftAuthPasscode() => ProvidePasscode(PasswordManagerAccessTwoFactorMode.MicrosoftAuthenticator, false);

            public OtpResult ProvideYubikeyPasscode() => ProvidePasscode(PasswordManagerAccessTwoFactorMode.YubikeyOTP, false);

            /// <summary>
            /// Duo status updates are ignored, so no progress is shown while Duo is pending.
            /// </summary>
            public void UpdateDuoStatus(DuoStatus status, string text)
            {
                // None
            }

            /// <summary>
            /// Shows one dialog for push-style approval, where the user may type a passcode or
            /// leave it blank and approve on the device. Example: blank input returns
            /// WaitForApproval, so the library waits for approval, while "123456" returns
            /// ContinueWithPasscode. Modes other than the three listed show an empty message.
            /// </summary>
            private OobResult AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode method)
            {
                var passcode = string.Empty;

                var message = string.Empty;
                switch (method)
                {
                    case PasswordManagerAccessTwoFactorMode.LastPassAuthenticator:
                        message = BusinessResources.LastPassTwoFactorAuthenticationType_LastPassAuthenticator;
                        break;
                    case PasswordManagerAccessTwoFactorMode.DuoMobile:
                        message = BusinessResources.LastPassTwoFactorAuthenticationType_Duo;
                        break;
                    case PasswordManagerAccessTwoFactorMode.Email:
                        message = UIResources.lblEmail;
                        break;
                }

                var result = UIService.ShowPasswordManagerAccessOOB2FA(message);

                if (result.Canceled)
                {
                    return OobResult.Cancel;
                }
                else
                {
                    passcode = result.Result;
                }

                if (!string.IsNullOrEmpty(passcode))
                {
                    return OobResult.ContinueWithPasscode(passcode, trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
                }
                else
                {
                    return OobResult.WaitForApproval(trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
                }
            }

            /// <summary>
            /// Cancel maps to OtpResult.Cancel. Otherwise the entered text is returned together
            /// with the remember-device flag.
            /// </summary>
            private OtpResult ProvidePasscode(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice = true)
            {
                var result = UIService.ShowPasswordManagementTwoFactorLogin(mode, true);

                if (result.Canceled) 
                {
                    return OtpResult.Cancel;
                }

                return new OtpResult(result.Result,  trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
            }
        }

        /// <summary>
        /// Replaces the current vault even if one is already open. With a mode other than UserShow
        /// no password prompt appears, so an account without a saved password leaves the vault
        /// null.
        /// </summary>
        public static void Init(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UserShow)
        {
            LogDebug(nameof(Init), "Enter");
            vault = GetVault(credentialsConnection, credentialResolveMode);
            LogDebug(nameof(Init), "Exit");
        }

        /// <summary>
        /// Opens the vault on first use, lets the user pick an entry, then resolves the picked id
        /// against the vault's accounts. Returns null on cancel or on any failure, after logging or
        /// showing a message.
        /// </summary>
        public static Account SelectLastPassEntry(CredentialsConnection credentialConnection)
        {
            LogDebug(nameof(SelectLastPassEntry), "Enter");

            if (!IsInitialized)
                Init(credentialConnection);

            if (AccountList() == null)
            {
                LogSilentAndDebug("Unable to get content of vault");
                return null;
            }

            var dialogResult = UIService.ShowSelectLastPassEntry(credentialConnection);

            if (dialogResult.Canceled) 
            {
                LogDebug(nameof(SelectLastPassEntry), "frmSelectLastPassEntry displayed, user cancel occurred");
                return null;
            }

            Account item;
            // The dialog returns the entry's id, which is matched against Account.Id.
            if (!TryGetItem(dialogResult.UuId, out item))
            {
                LogSilentAndDebug("Unable to find account information in LastPass : " + credentialConnection.LastPassName);
                UIService.ShowMessage(MsgResources.UnableToLoadLastPassEntryHasItBeenDeleted);
                return null;
            }

            LogDebug(nameof(SelectLastPassEntry), "Exit normal");

            return item;
        }

        /// <summary>
        /// CheckInit runs outside the try, so calling this before Init throws
        /// InvalidOperationException to the caller instead of returning false. Only an
        /// InvalidOperationException raised during the search is turned into false. The first
        /// account with an equal id wins.
        /// </summary>
        public static bool TryGetItem(string accountId, out Account account)
        {
            CheckInit();
            account = null;

            try
            {
                var item = vault.Accounts.FirstOrDefault(i => i.Id == accountId);

                if (item != null)
                {
                    account = item;
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Replaces any existing entry for the name. Empty names and null vaults are ignored.
        /// </summary>
        private static void AddCachedVault(string lastPassAccountName, Vault newVault)
        {
            if (string.IsNullOrEmpty(lastPassAccountName) || newVault == null)
                return;

            if (vaultCache.ContainsKey(lastPassAccountName))
                vaultCache.Remove(lastPassAccountName);

            vaultCache.Add(lastPassAccountName, newVault);
        }

        private static void CheckInit()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("Manager has not been initialized!");
        }

        private static Vault GetCachedVault(string lastPassAccountName)
        {
            if (string.IsNullOrEmpty(lastPassAccountName))
                return null;

            if (!vaultCache.TryGetValue(lastPassAccountName, out Vault vault))
                return null;

            return vault;
        }

        private static string GetDescription()
        {
            return ApplicationManager.ApplicationName;
        }

        /// <summary>
        /// An empty account name returns null before any prompt. Exceptions escaping Process,
        /// except a user cancel, are logged, drop the cached vault for that account and show the
        /// generic connection error.
        /// </summary>
        private static Vault GetVault(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UserShow)
        {
            LogDebug(nameof(GetVault), "Enter");
            // Logs only the lengths of the account name and password, not their text.
            LogDbgCode(credentialsConnection.LastPassAccountName, credentialsConnection.LastPassPassword);

            if (string.IsNullOrEmpty(credentialsConnection.LastPassAccountName))
            {
                LogDebug(nameof(GetVault), "LastPassAccountName is empty, exit");
                return null;
            }

            try
            {
                return Process(credentialsConnection, credentialResolveMode);
            }
            catch (Exception exc)
            {
                // A user cancel is rethrown, so the caller stops quietly without an error popup.
                if (ErrorManager.IsException<UserCancelConnectionException>(exc))
                {
                    throw;
                }

                LogDebug(nameof(GetVault), exc.Message);
                RemoveCachedVault(credentialsConnection.LastPassAccountName);

                UIService.ShowErrorMessage(MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid, false);
                return null;
            }
        }

        /// <summary>
        /// The platform follows the desktop-mode option. When trustMode is None, an empty trust
        /// token is sent and no token is created or stored.
        /// </summary>
        private static Vault GetVaultUsingSession(string username, string password, bool isDesktopMode, LastPassTwoFactorAuthenticationTrustMode trustMode)
        {
            LogDebug("GetVault(string username, string password)", string.Empty);

            var tryToTrustDevice = trustMode != LastPassTwoFactorAuthenticationTrustMode.None;
            string trustToken = string.Empty;
            if (tryToTrustDevice)
            {
                trustToken = GetLastPassTrustToken(username);
            }

            return Vault.Open(username, password, new ClientInfo(isDesktopMode ? Platform.Desktop : Platform.Mobile, trustToken, GetDescription()), new LastPassUI(trustMode));
        }

        /// <summary>
        /// Writes each length in hex over four characters of a random GUID, starting at index 9.
        /// Example: a 12-character name turns those four characters into "C", so the logged value
        /// shows the lengths without the strings.
        /// </summary>
        private static void LogDbgCode(string part1, string part2)
        {
            var actual1 = part1 ?? string.Empty;
            var actual2 = part2 ?? string.Empty;

            var g1 = Guid.NewGuid().ToString("D");
            var g1Replace = g1.Substring(9, 4);
            var g1Value = actual1.Length.ToString("X");
            g1 = g1.Replace(g1Replace, g1Value);

            var g2 = Guid.NewGuid().ToString("D");
            var g2Replace = g2.Substring(9, 4);
            var g2Value = actual2.Length.ToString("X");
            g2 = g2.Replace(g2Replace, g2Value);

            LogDebug("VaultID", g1 + "+" + g2);
        }

        private static void LogDebug(string methodName, string message)
        {
            // Debug lines take the form "LastPassManager.Method:message".
            LogManager.LogDebug($"{ DebugPrefix}{ methodName}:{ message}", DebugLevel.High, false);
        }

        private static void LogSilentAndDebug(string message)
        {
            LogDebug("SilentException", message);
            LogManager.LogSilentError(message, true);
        }

        private static void LogSilentAndDebug(Exception exc)
        {
            LogDebug("SilentException", exc.Message);
            LogManager.LogSilentError(exc);
        }

        /// <summary>
        /// Uses the saved password unless the connection always prompts or has none saved. In that
        /// case the login dialog asks for it, but only in UserShow mode; any other mode returns
        /// null without showing UI. The opened vault is stored in the static field as well as
        /// returned.
        /// </summary>
        private static Vault Process(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UserShow)
        {
            LogDebug(nameof(Process), "Enter");

            var passPhrase = credentialsConnection.LastPassPassword;

            if (credentialsConnection.LastPassAlwaysPromptForPassword || string.IsNullOrEmpty(credentialsConnection.LastPassPassword))
            {
                LogDebug(nameof(Process), "AlwaysPromptForPassword, or password null");
                if (credentialResolveMode != CredentialResolveMode.UserShow)
                    return null;

                var result = UIService.ShowLastPassLogin(credentialsConnection.LastPassAccountName);

                if (result.Canceled)
                {
                    LogDebug(nameof(Process), "user pressed cancel in frmLastPassPassPhrase");
                    return null;
                }

                LogDebug(nameof(Process), "frmLastPassPassPhrase, user pressed ok");
                passPhrase = result.Passphrase;
            }

            try
            {
                vault = GetVaultUsingSession(credentialsConnection.LastPassAccountName, passPhrase, OptionManager.Options.LastPassIsDesktopMode, OptionManager.Options.LastPassTwoFactorTrustMode);
                return vault;
            }
            catch (Exception exc)
            {
                if (exc is CanceledMultiFactorException)
                {
                    // user pressed escape on 2fa window, we are cancelling the request
                    // do not spam user with error popups
                    throw new UserCancelConnectionException();
                }

                // Any other failure is reported here and null is returned rather than thrown, so
                // GetVault's own error message does not also appear.
                LogDebug(nameof(Process), exc.Message);
                UIService.ShowErrorMessage(MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid, false);
                return null;
            }
        }

        private static void RemoveCachedVault(string lastPassAccountName)
        {
            if (string.IsNullOrEmpty(lastPassAccountName))
                return;

            if (vaultCache.ContainsKey(lastPassAccountName))
                vaultCache.Remove(lastPassAccountName);
        }
    }
}
