/*
 * Shows the GTK windows and prompts that credential resolvers ask for: sign-ins, two-factor codes,
 * account settings and entry pickers of outside password managers. Each one is turned into the
 * answer object the core expects. Picker windows go through RunWindow, which gets the window, a
 * lambda that reads its selection and a fallback answer, such as null, false, -1 or a result
 * marked canceled. Simple text questions go through Prompt, whose null return is treated as
 * canceled, and lists built here go through Choose. Account settings are edited in
 * DataSourceService.UserSettings and saved only once the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.PMPro;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.CredentialResolverTypeDescriptors.Resolvers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using DataSourceService = Daldevel.RemoteDesktopManager.Kernel.DataSourceService;
using OnePasswordManagement;

namespace Client
{
    // The credential vault windows of IUIService: sign-ins, account settings and entry pickers of the outside
    // password managers.
    public partial class GtkUIService
    {
        /// <summary>
        /// The lambda defers reading SelectedAccount until RunWindow calls it, rather than when the
        /// window is built; the fallback is null.
        /// </summary>
        public PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault)
        {
            var window = new SelectDashlaneEntryWindow(vault);
            return RunWindow(window, () => window.SelectedAccount, null);
        }

        public ISelectPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentials)
        {
            // A null credentials object gives the window a null database instead of throwing here.
            var window = new SelectPasswordSafeEntryWindow(credentials?.PasswordSafeDatabase);
            // The browse result is marked found (true) and carries the UUID and name read from the
            // window.
            return RunWindow(window, () => new PasswordSafeEntryResult
            {
                CredentialDynamicParameter = new CredentialDynamicParameterBrowseResult(true, window.PasswordSafeUuid, window.PasswordSafeName)
            }, new PasswordSafeEntryResult { Canceled = true });
        }

        // Asks the Password Server account (kept in the user's settings of the data source).
        public AuthAnvilPasswordServerCredential ShowAuthAnvilPasswordServerMyAccountSettings(CredentialsConnection credentials)
        {
            // The settings object is read for the current values and written back in place below.
            DataSourceUserSettings settings = DataSourceService.UserSettings;
            // The three arrays run in parallel: label, current value and a flag that is true only
            // for the password and the private vault key.
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_AuthAnvilPasswordServer,
                new[] { UIResources.lblOrganizationID, UIResources.lblUserName, UIResources.lblPassword, UIResources.lblPrivateVaultKey },
                new[] { settings.AuthAnvilPasswordServerOrganizationID, settings.AuthAnvilPasswordServerUsername, settings.AuthAnvilPasswordServerPassword, settings.AuthAnvilPasswordServerPrivateVaultKey },
                new[] { false, false, true, true });
            // The organization ID must be a whole number in invariant culture. "1024" gives 1024,
            // while "10 24", "" or a cancel return null, and nothing is written to the settings.
            if (values == null || !int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int organizationID))
                return null;

            // Stored as typed, while the credential below gets the parsed int.
            settings.AuthAnvilPasswordServerOrganizationID = values[0];
            settings.AuthAnvilPasswordServerUsername = values[1];
            settings.AuthAnvilPasswordServerPassword = values[2];
            settings.AuthAnvilPasswordServerPrivateVaultKey = values[3];
            // One save after all four values are written.
            DataSourceService.SaveUserSettings();
            // The list mode is not asked here; it comes unchanged from the settings.
            return new AuthAnvilPasswordServerCredential(organizationID, values[1], values[2], settings.AuthAnvilPasswordServerListMode, values[3]);
        }

        /// <summary>
        /// The answer lambda always gives true and the fallback false, so the caller learns only
        /// which way the window closed.
        /// </summary>
        public bool ShowAzureKeyVaultMyAccountSettings() => RunWindow(new AzureKeyVaultMyAccountSettingsWindow(), () => true, false);

        // The CyberArk Application Identity Manager account: application ID and certificate thumbprint.
        public bool ShowCyberArkAimMyAccountSettings()
        {
            DataSourceUserSettings settings = DataSourceService.UserSettings;
            // Neither field is flagged, unlike the password fields of the other settings prompts.
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_CyberArkAim,
                new[] { UIResources.lblApplicationID, UIResources.lblCertificateThumbprint },
                new[] { settings.CyberArkAimApplicationID, settings.CyberArkAimCertificateThumbprint },
                new[] { false, false });
            // Canceling leaves both settings untouched and unsaved.
            if (values == null)
                return false;

            settings.CyberArkAimApplicationID = values[0];
            settings.CyberArkAimCertificateThumbprint = values[1];
            DataSourceService.SaveUserSettings();
            return true;
        }

        /// <summary>
        /// Same true/false scheme as the Azure Key Vault settings.
        /// </summary>
        public bool ShowCyberArkMyAccountSettings() => RunWindow(new CyberArkMyAccountSettingsWindow(), () => true, false);

        public bool ShowDashlaneMyAccountSettings() => RunWindow(new DashlaneMyAccountSettingsWindow(), () => true, false);

        public IDashlaneTwoFactorLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType)
        {
            // The dialog is built by hand inside OnGtkThread to add the remember check box and the
            // resend button, and the lambda returns the answer object.
            return OnGtkThread<IDashlaneTwoFactorLoginResult>(() =>
            {
                // GTK's predefined responses are negative, so 10 cannot be mistaken for OK or
                // Cancel.
                const int RetryResponse = 10;
                var dialog = new PromptDialog(BusinessResources.CredentialResolverConnectionType_Dashlane);
                // The field label is the passcode type's enum name.
                Entry code = dialog.AddField(passcodeType.ToString(), string.Empty, false);
                CheckButton remember = dialog.AddCheck(UIResources.chkRememberThisDevice, false);
                dialog.AddButton(UIResources.butResendCode, RetryResponse);
                int response = RunDialogKeep(dialog);
                // Three outcomes are possible. Resend sets Retry true and Canceled false. An
                // accepted response leaves both false. Any other response, such as closing the
                // window, sets Canceled true. Code text and the remember flag are filled in every
                // case.
                var result = new DashlaneTwoFactorResult
                {
                    Canceled = response != RetryResponse && !Accepted(response),
                    Retry = response == RetryResponse,
                    Result = code.Text,
                    Remember = remember.Active
                };
                // The result is filled first, since destroying the dialog also destroys the entry
                // and check button read above.
                dialog.Destroy();
                return result;
            });
        }

        // The Password Server (DPS) account, kept in the user's settings of the data source.
        public bool ShowDPSMyAccountSettings()
        {
            DataSourceUserSettings settings = DataSourceService.UserSettings;
            // Only the password flag is true.
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_DPS, new[] { UIResources.lblUserName, UIResources.lblPassword }, new[] { settings.DPSUsername, settings.DPSPassword }, new[] { false, true });
            // Canceling returns false with the settings unchanged.
            if (values == null)
                return false;

            settings.DPSUsername = values[0];
            settings.DPSPassword = values[1];
            // Both values are written before one save.
            DataSourceService.SaveUserSettings();
            return true;
        }

        // Waits for the Google sign-in done in the browser (the window shows while GoogleDriveManager listens).
        public IGoogleDriveLoginResult ShowGoogleDriveAuthentication()
        {
            var window = new WaitingForGoogleDriveWindow();
            // On acceptance the refresh token and success flag come from the window's
            // authentication result; otherwise the default answer has Success false and
            // RefreshToken null.
            return RunWindow(window, () => new GoogleDriveLoginResult
            {
                RefreshToken = window.GoogleDriveAuthenticationResult.Result,
                Success = window.GoogleDriveAuthenticationResult.Status
            }, new GoogleDriveLoginResult());
        }

        // The Keeper account, kept in the user's settings of the data source.
        public bool ShowKeeperMyAccountSettings()
        {
            DataSourceUserSettings settings = DataSourceService.UserSettings;
            // Same layout as the DPS prompt: user name, then password flagged.
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_Keeper, new[] { UIResources.lblUserName, UIResources.lblPassword }, new[] { settings.KeeperUsername, settings.KeeperPassword }, new[] { false, true });
            // Canceling returns false and saves nothing.
            if (values == null)
                return false;

            settings.KeeperUsername = values[0];
            settings.KeeperPassword = values[1];
            DataSourceService.SaveUserSettings();
            return true;
        }

        public ILastPassLoginResult ShowLastPassLogin(string accountName)
        {
            // The title is the resolver's label, a dash, then accountName.
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_LastPass + " - " + accountName, new[] { UIResources.lblPassword }, new[] { string.Empty }, new[] { true });
            // Only a null return counts as canceled; any returned text, even empty, is passed on
            // as the passphrase.
            return values == null ? new LastPassLoginResult { Canceled = true } : new LastPassLoginResult { Passphrase = values[0] };
        }

        public bool ShowOnePasswordMyAccountSettings() => RunWindow(new OnePasswordMyAccountSettingWindow(), () => true, false);

        public string ShowPassPortalOrganizationPassphrase()
        {
            var window = new PassPortalOrganizationPassphraseWindow();
            // Null when the window is not accepted.
            return RunWindow(window, () => window.Passphrase, null);
        }

        public IPasswordManagerAccessCodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice)
        {
            // The title is the mode's enum name, with one unflagged code field.
            string[] values = Prompt(mode.ToString(), new[] { UIResources.lblCode }, new[] { string.Empty }, new[] { false });
            // As with LastPass, only a null return is a cancel.
            return values == null ? new CodeResult { Canceled = true } : new CodeResult { Result = values[0] };
        }

        // Picks the Duo device and the way to approve (push, call, passcode...).
        public IPasswordManagerAccessDuoResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.Common.DuoDevice[] devices, bool showRememberThisDevice, bool rememberThisDevice, bool showPasscode)
        {
            // Flattens devices into device/factor pairs, treating null device or factor lists as
            // empty. A device "Phone" with factors Push and Passcode gives two choices, or only
            // "Phone - Push" when showPasscode is false.
            var choices = (devices ?? new PasswordManagerAccess.Common.DuoDevice[0])
                .SelectMany(d => (d.Factors ?? new PasswordManagerAccess.Common.DuoFactor[0]).Where(f => showPasscode || f != PasswordManagerAccess.Common.DuoFactor.Passcode).Select(f => Tuple.Create(d, f)))
                .ToArray();
            // No choice is preselected.
            var choice = Choose("Duo", choices, c => c.Item1.Name + " - " + c.Item2, null);
            // Choose giving null is the only cancel; otherwise device and factor come from the
            // same pair.
            return choice == null ? new DuoResult { Canceled = true } : new DuoResult { DuoDevice = choice.Item1, DuoFactor = choice.Item2 };
        }

        // An approval done elsewhere (the user presses OK once approved), or a code typed here.
        public IPasswordManagerAccessCodeResult ShowPasswordManagerAccessOOB2FA(string message)
        {
            // The message itself is the prompt's title.
            string[] values = Prompt(message, new[] { UIResources.lblCode }, new[] { string.Empty }, new[] { false });
            return values == null ? new CodeResult { Canceled = true } : new CodeResult { Result = values[0] };
        }

        public PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken token, bool isNew, bool isReadOnly)
        {
            // The editor gets every token as well as the edited one; the answer is the window's
            // PMProToken, null when not accepted.
            var window = new PMProAccountEditorWindow(tokens, token, isNew, isReadOnly);
            return RunWindow(window, () => window.PMProToken, null);
        }

        public IAuthAnvilEntryResult ShowSelectAuthAnvilEntry(CredentialsConnection credentials)
        {
            var window = new SelectAuthAnvilPasswordServerEntryWindow(credentials);
            // Both answers carry the window's IsConnected. The fallback passes a null entry, which
            // AuthAnvilEntryResult turns into a not-found browse result.
            return RunWindow<IAuthAnvilEntryResult>(window, () => new AuthAnvilEntryResult(window.SelectedAuthAnvilPasswordServerEntry, window.IsConnected), new AuthAnvilEntryResult(null, window.IsConnected));
        }

        public Core.ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientId, string clientSecret)
        {
            var window = new SelectAzureKeyVaultEntryWindow(url, clientId, clientSecret);
            // The accepted answer carries only the selected secret item, which may itself be null.
            return RunWindow<Core.ISelectAzureKeyVaultResult>(window, () => new AzureKeyVaultResult { SelectedItem = window.SelectedItem }, new AzureKeyVaultResult { Canceled = true });
        }

        public ICyberArkAccountResult ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualDirectory, string sessionToken)
        {
            var window = new SelectCyberArkAccountWindow(safes, url, virtualDirectory, sessionToken);
            // Null both when no account is selected and when the window is not accepted, so the
            // caller cannot tell the two apart.
            return RunWindow<ICyberArkAccountResult>(window, () => window.SelectedAccount == null ? null : new CyberArkAccountResult(window.SelectedAccount), null);
        }

        public ISelectVaultEntryResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accounts, string email)
        {
            var window = new SelectLastPassEntryWindow(accounts, email);
            // VaultEntryResult.From turns a missing selection (null ID) into the shared Cancel
            // answer.
            return RunWindow<ISelectVaultEntryResult>(window, () => VaultEntryResult.From(window.SelectedAccount?.Id, window.SelectedAccount?.Name), VaultEntryResult.Cancel);
        }

        public ISelectVaultEntryResult ShowSelectLastPassEntry(CredentialsConnection credentials)
        {
            var window = new SelectLastPassEntryWindow(credentials);
            // Same answer scheme as the overload above; only the window's constructor input
            // differs.
            return RunWindow<ISelectVaultEntryResult>(window, () => VaultEntryResult.From(window.SelectedAccount?.Id, window.SelectedAccount?.Name), VaultEntryResult.Cancel);
        }

        // 1Password desktop vaults (OPVault folders) have no picker window in this client: the user is told to use a
        // 1Password web account, which has one.
        public ISelectVaultEntryResult ShowSelectOnePasswordEntry(string database, Keychain keychain)
        {
            this.ShowMessage(string.Format(MsgResources.XCanOnlyBeBrowsedWithAOnePasswordWebAccount, database));
            // The shared Cancel answer, so the caller sees no selection.
            return VaultEntryResult.Cancel;
        }

        public ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session)
        {
            var window = new SelectOnePasswordWebEntryWindow(vaults, session);
            // Account and vault ID are read together, so they describe the same pick.
            return RunWindow<ISelectOnePasswordWebEntryResult>(window, () => new OnePasswordWebEntryResult { Account = window.SelectedAccount, VaultID = window.SelectedVaultID }, new OnePasswordWebEntryResult { Canceled = true });
        }

        public ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string email, string masterPassword, string organizationPassphrase, PassPortalRequestUserResult requestUserResult)
        {
            var window = new SelectPassPortalPasswordEntryWindow(url, email, masterPassword, organizationPassphrase, requestUserResult);
            return RunWindow<ISelectPassPortalEntryResult>(window, () =>
            {
                PassPortalPassword password = window.SelectedPassword;
                // No selected password counts as canceled, even when the window is accepted.
                return password == null ? new PassPortalEntryResult { Canceled = true } : new PassPortalEntryResult
                {
                    ID = password.Id,
                    ClientID = password.ClientId,
                    ClientName = password.ClientId,
                    CredentialName = password.CredentialName,
                    Description = password.Description,
                    Username = password.Username
                };
            }, new PassPortalEntryResult { Canceled = true });
        }

        // The Passwordstate password picked, -1 when none.
        public int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentials, bool isReadOnly)
        {
            var window = new SelectPasswordstatePasswordEntryWindow(credentials);
            // A null CurrentPassword and the fallback both give -1.
            return RunWindow(window, () => window.CurrentPassword?.PasswordID ?? -1, -1);
        }

        // The Passwordstate password list picked, -1 when none.
        public int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentials, bool isReadOnly)
        {
            var window = new SelectPasswordstatePasswordListEntryWindow(credentials);
            // Same -1 rule, applied to the selected list.
            return RunWindow(window, () => window.CurrentPasswordList?.PasswordListID ?? -1, -1);
        }

        public ISelectPleasantPasswordServerEntryResult ShowSelectPleasantPasswordServerEntry(CredentialsConnection credentials)
        {
            var window = new SelectPleasantPasswordServerEntryWindow(credentials);
            return RunWindow<ISelectPleasantPasswordServerEntryResult>(window, () =>
            {
                var entry = window.SelectedPleasantPasswordServerEntry;
                // The entry's ID is passed on as text; no entry selected counts as canceled.
                return entry == null ? new PleasantEntryResult { Canceled = true } : new PleasantEntryResult { ID = entry.Id.ToString(), Name = entry.Name };
            }, new PleasantEntryResult { Canceled = true });
        }

        // Picks one of the user's Password Manager Pro tokens.
        public ISelectPMProAccountResult ShowSelectPMProAccount()
        {
            // Tokens come straight from the user's settings and are labelled by their ToString,
            // with none preselected.
            PMProToken token = Choose(BusinessResources.CredentialResolverConnectionType_PMPro, DataSourceService.UserSettings.PMProTokenArray, t => t.ToString(), null);
            // Null rather than a canceled result when nothing is chosen.
            return token == null ? null : new PMProAccountResult { Token = token };
        }

        public ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection credentials)
        {
            var window = new SelectPMProEntryWindow(credentials);
            // In the fallback the four IDs and names keep PMProAccountResult's empty-string
            // defaults.
            return RunWindow<ISelectPMProEntry>(window, () => new PMProAccountResult
            {
                AccountID = window.AccountID,
                AccountName = window.AccountName,
                ResourceID = window.ResourceID,
                ResourceName = window.ResourceName
            }, new PMProAccountResult { Canceled = true });
        }

        public Daldevel.RemoteDesktopManager.Business.SecretServer.SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credentials, SecretServerReader reader)
        {
            var window = new SelectSecretServerEntryWindow(credentials, reader);
            // Null when the window is not accepted.
            return RunWindow(window, () => window.SelectedSecretServerEntry, null);
        }

        // Picks an account (and its credentials when it has several) of the Sticky Password vault.
        public ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string userName, string password, PasswordManagerAccess.StickyPassword.Account[] accounts, string accountName)
        {
            // One choice per account and credential pair; an account with no credentials, or a
            // null list, offers none.
            var choices = (accounts ?? new PasswordManagerAccess.StickyPassword.Account[0])
                .SelectMany(a => (a.Credentials ?? new PasswordManagerAccess.StickyPassword.Credentials[0]).Select(c => Tuple.Create(a, c)))
                .ToArray();
            // The first pair whose account name matches accountName, ignoring case, is
            // preselected: "work" matches an account named "Work". With no match nothing is
            // preselected.
            var current = choices.FirstOrDefault(c => string.Equals(c.Item1.Name, accountName, StringComparison.OrdinalIgnoreCase));
            // Labels read as account name and user name, e.g. "Work (admin)".
            var choice = Choose(BusinessResources.CredentialResolverConnectionType_StickyPassword, choices, c => c.Item1.Name + " (" + c.Item2.Username + ")", current);
            // Both the account ID and the credential's user name come from the chosen pair.
            return choice == null ? new StickyEntryResult { Canceled = true } : new StickyEntryResult { AccountId = choice.Item1.Id, CredentialUsername = choice.Item2.Username };
        }

        public ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentials)
        {
            var window = new SelectTrueKeyEntryWindow(credentials);
            // The accepted answer carries the window's account, which may be null.
            return RunWindow<ISelectTrueKeyEntryResult>(window, () => new TrueKeyEntryResult { SelectedAccount = window.SelectedAccount }, new TrueKeyEntryResult { Canceled = true });
        }

        public ISelectZohoVaultEntryResult ShowSelectZohoVaulEntry(string email, string password, string passphrase)
        {
            var window = new SelectZohoVaultEntryWindow(email, password, passphrase);
            // Same scheme for the Zoho vault account.
            return RunWindow<ISelectZohoVaultEntryResult>(window, () => new ZohoEntryResult { Account = window.SelectedAccount }, new ZohoEntryResult { Canceled = true });
        }

        public IStickyPasswordLoginResult ShowStickyPasswordLogin()
        {
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_StickyPassword, new[] { UIResources.lblPassword }, new[] { string.Empty }, new[] { true });
            // Only a null return is a cancel; the typed password is passed on as is.
            return values == null ? new StickyLoginResult { Canceled = true } : new StickyLoginResult { Password = values[0] };
        }

        public ITeamPassCredentialsResult ShowTeamPassCredentialsSelection(string host, string apiKey, string userName, bool usePersonalCredentials)
        {
            // The window gets host, API key and user name.
            var window = new SelectTeamPassEntryWindow(host, apiKey, userName);
            return RunWindow<ITeamPassCredentialsResult>(window, () =>
            {
                var item = window.SelectedTeamPassItem;
                // AccountID repeats the item's ID, and AccountName is its label.
                return item == null ? new TeamPassResult { Cancel = true } : new TeamPassResult { ID = item.ID, AccountID = item.ID, AccountName = item.Label, Login = item.Login, Password = item.Password };
            }, new TeamPassResult { Cancel = true });
        }

        // Opens the True Key vault of the credentials (with a wait window) and hands it to the callback.
        public void ShowTrueKeyUI(CredentialsConnection credentials, Action<ITrueKeyUIResult> onCompleted)
        {
            // Declared outside the lambda so that the code run by ShowWaitProgress can assign it.
            PasswordManagerAccess.TrueKey.Vault vault = null;
            try
            {
                // The vault is opened with the e-mail and password held in the credentials.
                this.ShowWaitProgress(BusinessResources.CredentialResolverConnectionType_TrueKey, () => vault = PasswordManagerAccess.TrueKey.Vault.Open(credentials.TrueKeyEmail, credentials.TrueKeyPassword));
            }
            catch (Exception ex)
            {
                // Errors are logged and shown rather than thrown to the caller; the inner
                // exception's message is preferred when there is one.
                LogManager.LogError(ex);
                this.ShowErrorMessage(ex.InnerException?.Message ?? ex.Message, false);
            }

            // Runs whether or not the open failed; after a failure Vault is null.
            onCompleted?.Invoke(new TrueKeyUIResult { Vault = vault });
        }

        public IPasswordLoginResult ShowZohoLogin()
        {
            string[] values = Prompt(BusinessResources.CredentialResolverConnectionType_ZohoVault, new[] { UIResources.lblPassword }, new[] { string.Empty }, new[] { true });
            // Only a null return is a cancel.
            return values == null ? new PasswordLoginResult { Cancel = true } : new PasswordLoginResult { Password = values[0] };
        }

        #region Answers

        private sealed class PasswordSafeEntryResult : ISelectPasswordSafeEntryResult
        {
            public bool Canceled { get; set; }

            public CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; set; }
        }

        private sealed class DashlaneTwoFactorResult : IDashlaneTwoFactorLoginResult
        {
            public bool Canceled { get; set; }

            public bool Remember { get; set; }

            public string Result { get; set; }

            public bool Retry { get; set; }
        }

        private sealed class GoogleDriveLoginResult : IGoogleDriveLoginResult
        {
            public string RefreshToken { get; set; }

            public bool Success { get; set; }
        }

        private sealed class LastPassLoginResult : ILastPassLoginResult
        {
            public bool Canceled { get; set; }

            public string Passphrase { get; set; }
        }

        private sealed class CodeResult : IPasswordManagerAccessCodeResult
        {
            public bool Canceled { get; set; }

            public string Result { get; set; }
        }

        private sealed class DuoResult : IPasswordManagerAccessDuoResult
        {
            public bool Canceled { get; set; }

            public PasswordManagerAccess.Common.DuoDevice DuoDevice { get; set; }

            public PasswordManagerAccess.Common.DuoFactor DuoFactor { get; set; }
        }

        /// <summary>
        /// Builds the browse result from the entry at construction, so the answer is fixed once
        /// made.
        /// </summary>
        private sealed class AuthAnvilEntryResult : IAuthAnvilEntryResult
        {
            public AuthAnvilEntryResult(AuthAnvilPasswordServerEntry entry, bool isConnected)
            {
                this.IsConnected = isConnected;
                // A found entry gives (true, its password GUID as text, its name); a null entry
                // gives (false, null, "").
                this.CredentialDynamicParameter = entry != null
                    ? new CredentialDynamicParameterBrowseResult(true, entry.PasswordGuid.ToString(), entry.PasswordName)
                    : new CredentialDynamicParameterBrowseResult(false, null, string.Empty);
            }

            public CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; }

            public bool IsConnected { get; }
        }

        private sealed class AzureKeyVaultResult : Core.ISelectAzureKeyVaultResult
        {
            public bool Canceled { get; set; }

            public Microsoft.Azure.KeyVault.Models.SecretItem SelectedItem { get; set; }
        }

        private sealed class CyberArkAccountResult : ICyberArkAccountResult
        {
            /// <summary>
            /// The account must not be null, since its fields are copied at once; the caller checks
            /// SelectedAccount before calling.
            /// </summary>
            public CyberArkAccountResult(CyberArkAccountV10 account)
            {
                this.Domain = account.Domain;
                this.ID = account.ID;
                this.Username = account.Username;
            }

            public string Domain { get; }

            public string ID { get; }

            public string Username { get; }
        }

        private sealed class VaultEntryResult : ISelectVaultEntryResult
        {
            /// <summary>
            /// One shared instance serves every cancel; its private setters keep it from being
            /// changed.
            /// </summary>
            public static readonly VaultEntryResult Cancel = new VaultEntryResult { Canceled = true };

            public bool Canceled { get; private set; }

            public string Name { get; private set; }

            public string UuId { get; private set; }

            /// <summary>
            /// A null ID, whatever the name, gives Cancel. ("7", "Mail") gives a new answer with
            /// UuId "7" and Name "Mail".
            /// </summary>
            public static VaultEntryResult From(string id, string name) => id == null ? Cancel : new VaultEntryResult { UuId = id, Name = name };
        }

        private sealed class OnePasswordWebEntryResult : ISelectOnePasswordWebEntryResult
        {
            public PasswordManagerAccess.OnePassword.Account Account { get; set; }

            public bool Canceled { get; set; }

            public string VaultID { get; set; }
        }

        private sealed class PassPortalEntryResult : ISelectPassPortalEntryResult
        {
            public bool Canceled { get; set; }

            public string ClientID { get; set; }

            public string ClientName { get; set; }

            public string CredentialName { get; set; }

            public string Description { get; set; }

            public string ID { get; set; }

            public string Username { get; set; }
        }

        private sealed class PleasantEntryResult : ISelectPleasantPasswordServerEntryResult
        {
            public bool Canceled { get; set; }

            public string ID { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// The empty-string defaults are what a canceled answer carries for the four IDs and names.
        /// </summary>
        private sealed class PMProAccountResult : ISelectPMProAccountResult
        {
            public string AccountID { get; set; } = string.Empty;

            public string AccountName { get; set; } = string.Empty;

            public bool Canceled { get; set; }

            public string ResourceID { get; set; } = string.Empty;

            public string ResourceName { get; set; } = string.Empty;

            public PMProToken Token { get; set; }
        }

        private sealed class StickyEntryResult : ISelectStickyPasswordEntryResult
        {
            public long AccountId { get; set; }

            public bool Canceled { get; set; }

            public string CredentialUsername { get; set; }
        }

        private sealed class StickyLoginResult : IStickyPasswordLoginResult
        {
            public bool Canceled { get; set; }

            public string Password { get; set; }
        }

        private sealed class TrueKeyEntryResult : ISelectTrueKeyEntryResult
        {
            public bool Canceled { get; set; }

            public PasswordManagerAccess.TrueKey.Account SelectedAccount { get; set; }
        }

        /// <summary>
        /// Has no cancel flag; a null Vault is the only sign that opening failed.
        /// </summary>
        private sealed class TrueKeyUIResult : ITrueKeyUIResult
        {
            public PasswordManagerAccess.TrueKey.Vault Vault { get; set; }
        }

        private sealed class ZohoEntryResult : ISelectZohoVaultEntryResult
        {
            public PasswordManagerAccess.ZohoVault.Account Account { get; set; }

            public bool Canceled { get; set; }
        }

        private sealed class TeamPassResult : ITeamPassCredentialsResult
        {
            public string AccountID { get; set; }

            public string AccountName { get; set; }

            public bool Cancel { get; set; }

            public string ID { get; set; }

            public string Login { get; set; }

            public string Password { get; set; }
        }

        private sealed class PasswordLoginResult : IPasswordLoginResult
        {
            public bool Cancel { get; set; }

            public string Password { get; set; }
        }

        #endregion
    }
}
