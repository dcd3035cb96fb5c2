/*
 * Gives the rest of the program one static entry point to the user interface. Every member
 * forwards to the IUIService held by ServiceContainer, so this class owns no state and draws
 * nothing itself. Most members go through Instance, which resolves the service on each call. A few
 * state reads (AllPhasesInitialized, CurrentTreeView, FrmMain, MainFormCreated, the MainFormReady
 * getter and Theme) use TryResolve with null-conditional access instead. They therefore still
 * answer false, null or Theme.Light when no IUIService is registered. The members are grouped into
 * regions for UI state, messages, progress, entries and data sources, and credential vaults.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    using Core;
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business.SecretServer;
    using Daldevel.RemoteDesktopManager.Forms;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using OnePasswordManagement;

    // Static access to the registered IUIService (see ServiceContainer): the program's messages, dialogs and main
    // form, shown by the user interface that registered itself at start-up.
    public static partial class UIService
    {
        /// <summary>
        /// Resolved on every access and never stored in a field. Every member below that uses it
        /// needs an IUIService to be registered, unlike the TryResolve-based reads.
        /// </summary>
        public static IUIService Instance => ServiceContainer.Resolve<IUIService>();

        #region State of the user interface

        /// <summary>
        /// TryResolve with ?. and ?? false means this reads false when no IUIService is registered,
        /// so code that runs before registration can still ask.
        /// </summary>
        public static bool AllPhasesInitialized => ServiceContainer.TryResolve<IUIService>()?.AllPhasesInitialized ?? false;

        /// <summary>
        /// Goes through Instance, so unlike the flag above it has no fallback when no service is
        /// registered.
        /// </summary>
        public static bool ControlPressed => Instance.ControlPressed;

        /// <summary>
        /// Null when no IUIService is registered; otherwise whatever tree view the service reports,
        /// which may itself be null.
        /// </summary>
        public static Client.Views.Controls.ConnectionTreeView CurrentTreeView => ServiceContainer.TryResolve<IUIService>()?.CurrentTreeView;

        /// <summary>The main window; null before it is created (or when no user interface is registered).</summary>
        public static IMainForm FrmMain => ServiceContainer.TryResolve<IUIService>()?.FrmMain;

        /// <summary>
        /// Read through Instance on each access; no value is kept here.
        /// </summary>
        public static bool IsShowGroupDetails => Instance.IsShowGroupDetails;

        /// <summary>
        /// Reads false rather than going through Instance when no service is registered, the same
        /// pattern as AllPhasesInitialized.
        /// </summary>
        public static bool MainFormCreated => ServiceContainer.TryResolve<IUIService>()?.MainFormCreated ?? false;

        /// <summary>
        /// The two accessors resolve differently. Reading falls back to false through TryResolve
        /// when no service is registered, while assigning goes through Instance, so a write needs a
        /// registered IUIService.
        /// </summary>
        public static bool MainFormReady
        {
            get => ServiceContainer.TryResolve<IUIService>()?.MainFormReady ?? false;
            set => Instance.MainFormReady = value;
        }

        /// <summary>
        /// Theme.Light is used only when TryResolve gives null; a registered service's own theme is
        /// returned unchanged.
        /// </summary>
        public static Theme Theme => ServiceContainer.TryResolve<IUIService>()?.Theme ?? Theme.Light;

        /// <summary>
        /// Through Instance, like the other members without a fallback.
        /// </summary>
        public static ViewMode ViewMode => Instance.ViewMode;

        /// <summary>
        /// Forwarded with no arguments; how the application shuts down is left to the registered
        /// implementation.
        /// </summary>
        public static void ExitApplication() => Instance.ExitApplication();

        /// <summary>
        /// The action is passed to the service unchanged; when and on which thread it runs is
        /// decided by the registered implementation.
        /// </summary>
        public static void Invoke(Action action) => Instance.Invoke(action);

        /// <summary>
        /// This class keeps no lock count and does not pair LockUI with UnlockUI; each call goes
        /// straight to the service.
        /// </summary>
        public static void LockUI() => Instance.LockUI();

        /// <summary>
        /// Both refresh calls take no arguments, so what gets refreshed is chosen by the service.
        /// </summary>
        public static void RefreshDataSources() => Instance.RefreshDataSources();

        public static void RefreshView() => Instance.RefreshView();

        /// <summary>Waits without freezing the user interface.</summary>
        public static void Sleep(int milliseconds) => Instance.Sleep(milliseconds);

        /// <summary>
        /// The counterpart of LockUI, forwarded with no check that a lock is held.
        /// </summary>
        public static void UnlockUI() => Instance.UnlockUI();

        /// <summary>
        /// Forwarded with no arguments; the service works out the new location itself.
        /// </summary>
        public static void UpdateNavigationTabLocation() => Instance.UpdateNavigationTabLocation();

        #endregion

        #region Messages

        /// <summary>
        /// Takes the CanSaveResult from a save check and lets the service turn it into the message
        /// shown.
        /// </summary>
        public static void ShowAccessDenied(CanSaveResult canSave) => Instance.ShowAccessDenied(canSave);

        /// <summary>
        /// defaultToNo defaults to false and icon to MessageBoxIcon.Question from Windows Forms.
        /// Both are passed through, and the bool returned is the service's answer.
        /// </summary>
        public static bool ShowConfirmationMessage(string message, bool defaultToNo = false, MessageBoxIcon icon = MessageBoxIcon.Question) => Instance.ShowConfirmationMessage(message, defaultToNo, icon);

        /// <summary>
        /// Takes the exception object itself rather than a message, so the service can show details
        /// drawn from it.
        /// </summary>
        public static void ShowErrorDetailMessage(Exception exception) => Instance.ShowErrorDetailMessage(exception);

        /// <summary>
        /// Shorthand for the two-argument overload with writeToLog set to true, so a plain
        /// ShowErrorMessage call also logs.
        /// </summary>
        public static void ShowErrorMessage(string message) => Instance.ShowErrorMessage(message, true);

        /// <param name="writeToLog">Whether the message also goes to the application log.</param>
        public static void ShowErrorMessage(string message, bool writeToLog) => Instance.ShowErrorMessage(message, writeToLog);

        /// <summary>
        /// Sets the caption instead; this overload has no writeToLog argument, so logging is left
        /// to the service's own overload.
        /// </summary>
        public static void ShowErrorMessage(string message, string caption) => Instance.ShowErrorMessage(message, caption);

        /// <summary>
        /// Takes no arguments; the text shown comes from the service.
        /// </summary>
        public static void ShowExpiredSubscriptionMessage() => Instance.ShowExpiredSubscriptionMessage();

        /// <summary>
        /// The message is passed unchanged; the surrounding wording, if any, is added by the
        /// service.
        /// </summary>
        public static void ShowFeatureNotSupported(string message) => Instance.ShowFeatureNotSupported(message);

        public static void ShowMessage(string message) => Instance.ShowMessage(message);

        /// <summary>
        /// action is handed over as an EventHandler tied to actionText; this class never invokes it
        /// itself.
        /// </summary>
        public static void ShowMessageWithAction(string caption, string message, string actionText, EventHandler action) => Instance.ShowMessageWithAction(caption, message, actionText, action);

        /// <summary>
        /// Returns a bool, whereas ShowOKCancelWarningMessage below returns the DialogResult for
        /// the caller to inspect.
        /// </summary>
        public static bool ShowOKCancelConfirmationMessage(string message) => Instance.ShowOKCancelConfirmationMessage(message);

        public static DialogResult ShowOKCancelWarningMessage(string message) => Instance.ShowOKCancelWarningMessage(message);

        /// <summary>
        /// yesText and noText relabel the two answers; the raw DialogResult is returned for the
        /// caller to compare.
        /// </summary>
        public static DialogResult ShowQuestionMessage(string message, string yesText, string noText) => Instance.ShowQuestionMessage(message, yesText, noText);

        /// <summary>Logs an error without showing it.</summary>
        public static void ShowSilentErrorMessage(string message) => Instance.ShowSilentErrorMessage(message);

        /// <summary>
        /// Returns an ISystemMessageResult object rather than a DialogResult or bool.
        /// </summary>
        public static ISystemMessageResult ShowSystemMessage(string message) => Instance.ShowSystemMessage(message);

        /// <summary>
        /// Forwarded unchanged with no logging flag, unlike the error and warning overloads.
        /// </summary>
        public static void ShowValidationMessage(string message) => Instance.ShowValidationMessage(message);

        /// <summary>
        /// The same default as ShowErrorMessage: the one-argument form passes writeToLog as true.
        /// </summary>
        public static void ShowWarningMessage(string message) => Instance.ShowWarningMessage(message, true);

        public static void ShowWarningMessage(string message, bool writeToLog) => Instance.ShowWarningMessage(message, writeToLog);

        /// <summary>
        /// The Yes/No/Cancel forms return DialogResult so that callers can tell Cancel apart from
        /// No.
        /// </summary>
        public static DialogResult ShowYesNoCancelErrorMessage(string message) => Instance.ShowYesNoCancelErrorMessage(message);

        /// <summary>
        /// The only overload here that takes a caption and labels for all three buttons, in the
        /// order yes, no, cancel.
        /// </summary>
        public static DialogResult ShowYesNoCancelMessage(string caption, string message, string yesText, string noText, string cancelText) => Instance.ShowYesNoCancelMessage(caption, message, yesText, noText, cancelText);

        public static DialogResult ShowYesNoCancelWarningMessage(string message) => Instance.ShowYesNoCancelWarningMessage(message);

        /// <summary>
        /// The two Yes/No forms differ only in whether the service shows a question or a warning.
        /// </summary>
        public static DialogResult ShowYesNoQuestionMessage(string message) => Instance.ShowYesNoQuestionMessage(message);

        public static DialogResult ShowYesNoWarningMessage(string message) => Instance.ShowYesNoWarningMessage(message);

        #endregion

        #region Progress

        /// <summary>
        /// Ends the wait message opened by the message-only ShowWaitProgress overloads; it takes no
        /// argument, so it does not name which message to close.
        /// </summary>
        public static void HideWaitProgress() => Instance.HideWaitProgress();

        /// <summary>Shows a wait message until <see cref="HideWaitProgress"/>.</summary>
        public static void ShowWaitProgress(string message) => Instance.ShowWaitProgress(message, 0);

        /// <summary>Shows a wait message once <paramref name="delay"/> milliseconds have passed, until <see cref="HideWaitProgress"/>.</summary>
        public static void ShowWaitProgress(string message, int delay) => Instance.ShowWaitProgress(message, delay);

        /// <summary>Runs <paramref name="action"/> while a wait message shows.</summary>
        public static void ShowWaitProgress(string message, Action action) => Instance.ShowWaitProgress(message, action);

        /// <summary>Runs <paramref name="action"/> with a progress window of <paramref name="maximum"/> steps.</summary>
        /// <summary>Runs <paramref name="action"/> while a wait message shows; <paramref name="cancelAction"/>, when given, is what a Cancel button does.</summary>
        public static void ShowWaitProgress(string message, Action action, Action cancelAction) => Instance.ShowWaitProgress(message, action, cancelAction);

        /// <summary>
        /// The callback receives the IProgressWindow as its argument, so progress is reported
        /// through that object rather than through this class.
        /// </summary>
        public static void ShowWaitProgress(string message, int maximum, Action<IProgressWindow> action) => Instance.ShowWaitProgress(message, maximum, action);

        /// <summary>
        /// Takes no arguments; what the wait shows and how long it lasts are decided by the
        /// service.
        /// </summary>
        public static void ShowWaitingForPortKnock() => Instance.ShowWaitingForPortKnock();

        #endregion

        #region Entries, data sources, files

        /// <summary>
        /// isNew is passed on with the TwoFactorInfo; the bool returned comes from the service.
        /// </summary>
        public static bool ConfigureGoogleAuthenticator(TwoFactorInfo info, bool isNew) => Instance.ConfigureGoogleAuthenticator(info, isNew);

        /// <summary>A free port, not one of <paramref name="excludedPorts"/>; -1 when none was chosen.</summary>
        public static int GeneratePort(int[] excludedPorts, string host = null) => Instance.GeneratePort(excludedPorts, host);

        /// <summary>
        /// The ConnectionEvents object is handed over whole; the bool is the service's answer and
        /// is not checked here.
        /// </summary>
        public static bool PromptBeforeConnectionMessage(ConnectionEvents events) => Instance.PromptBeforeConnectionMessage(events);

        /// <summary>
        /// Called with the X509Certificate and the server name; whether the certificate is accepted
        /// is the service's decision, returned as the bool.
        /// </summary>
        public static bool PromptForCertificate(X509Certificate certificate, string server) => Instance.PromptForCertificate(certificate, server);

        /// <summary>
        /// Takes no filter, so which entries are offered is decided by the service.
        /// </summary>
        public static Connection SelectCredential() => Instance.SelectCredential();

        /// <summary>
        /// Returns an ICredentialTypeResult object rather than the chosen type directly.
        /// </summary>
        public static ICredentialTypeResult SelectCredentialType() => Instance.SelectCredentialType();

        /// <summary>
        /// Returns the chosen BaseConnectionDataSource; the value on cancel is whatever the service
        /// returns.
        /// </summary>
        public static BaseConnectionDataSource SelectDataSource() => Instance.SelectDataSource();

        /// <summary>A host picked from the network; null when cancelled.</summary>
        public static string SelectHost(string host = null) => Instance.SelectHost(host);

        /// <summary>
        /// All choices go in through the single SelectVariableParameter object; the chosen variable
        /// comes back as a string.
        /// </summary>
        public static string SelectVariable(SelectVariableParameter parameters) => Instance.SelectVariable(parameters);

        /// <summary>
        /// The connection and seven strings are passed in the same order. date is a string here, so
        /// any formatting of it is done by the caller.
        /// </summary>
        public static bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string loggedUser, string connectionUsername, string machineName, string date, string prompt, string client)
            => Instance.ShowConnectionAlreadyOpenedConfirmation(connection, userName, loggedUser, connectionUsername, machineName, date, prompt, client);

        /// <summary>Opens the entry editor; the answer is a ConnectionEditorResult, or null when nothing was shown.</summary>
        public static object ShowConnectionEditor(IConnectionEditorParameters parameters) => Instance.ShowConnectionEditor(parameters);

        /// <summary>
        /// The connection log members take a ConnectionLogEntity. The prompts and views return
        /// nothing, while the edit forms return an IConnectionLogResult.
        /// </summary>
        public static void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog) => Instance.ShowConnectionLogClosePrompt(connectionLog);

        public static void ShowConnectionLogEntryView(ConnectionLogEntity connectionLog) => Instance.ShowConnectionLogEntryView(connectionLog);

        /// <summary>
        /// isCredentialViewed defaults to false. The two required flags are passed through, so
        /// whether a missing value is refused is up to the service.
        /// </summary>
        public static ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string name, bool commentRequired, bool ticketNumberRequired, bool isCredentialViewed = false)
            => Instance.ShowConnectionLogOpenConnectionCommentView(name, commentRequired, ticketNumberRequired, isCredentialViewed);

        public static void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog) => Instance.ShowConnectionLogOpenPrompt(connectionLog);

        /// <summary>
        /// Pairs a Connection with a free-form message and returns an IConnectionLogResult, like
        /// the edit forms below.
        /// </summary>
        public static IConnectionLogResult ShowConnectionStatusMessage(Connection connection, string message) => Instance.ShowConnectionStatusMessage(connection, message);

        public static void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource) => Instance.ShowDiagnoseMCDFOfflineCache(dataSource);

        /// <summary>
        /// The SQLite variant takes a cache flag that the MCDF variant above lacks.
        /// </summary>
        public static void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache) => Instance.ShowDiagnoseSQLiteOfflineCache(dataSource, cache);

        public static IConnectionLogResult ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog) => Instance.ShowEditConnectionLogCloseConnectionCommentView(connectionLog);

        public static IConnectionLogResult ShowEditConnectionLogNote(ConnectionLogEntity connectionLog) => Instance.ShowEditConnectionLogNote(connectionLog);

        public static IConnectionLogResult ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog) => Instance.ShowEditConnectionLogOpenConnectionComment(connectionLog);

        /// <summary>
        /// The password and isNew flag go in, and the answer comes back as an
        /// IOfflinePasswordResult object.
        /// </summary>
        public static IOfflinePasswordResult ShowOfflinePassword(string password, bool isNew) => Instance.ShowOfflinePassword(password, isNew);

        /// <summary>
        /// The open and save panels report through callbacks instead of return values. onClosed
        /// receives the chosen paths as an array, since multiSelect can allow several.
        /// </summary>
        public static void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> onClosed) => Instance.ShowOpenPanel(filter, multiSelect, onClosed);

        /// <summary>
        /// The filter can be one string or an array; each overload forwards to the matching service
        /// overload.
        /// </summary>
        public static void ShowOpenPanel(string filter, bool multiSelect, Action<string[]> onClosed) => Instance.ShowOpenPanel(filter, multiSelect, onClosed);

        /// <summary>
        /// This form adds checkFileExists and showHiddenFiles; the shorter forms do not pass them,
        /// leaving them to the service's own overloads.
        /// </summary>
        public static void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> onClosed, bool checkFileExists, bool showHiddenFiles) => Instance.ShowOpenPanel(filter, multiSelect, onClosed, checkFileExists, showHiddenFiles);

        /// <summary>
        /// Takes a proposed file name and returns the name the service hands back.
        /// </summary>
        public static string ShowRecordingFileNamePrompt(string fileName) => Instance.ShowRecordingFileNamePrompt(fileName);

        /// <summary>
        /// onClosed gets a single path here, unlike the open panel's array. showOverwritePrompt and
        /// addExtension are passed through.
        /// </summary>
        public static void ShowSavePanel(string[] filter, string fileName, bool showOverwritePrompt, bool addExtension, Action<string> onClosed) => Instance.ShowSavePanel(filter, fileName, showOverwritePrompt, addExtension, onClosed);

        /// <summary>
        /// The same as above, with showHiddenFiles added as the last argument.
        /// </summary>
        public static void ShowSavePanel(string[] filter, string fileName, bool showOverwritePrompt, bool addExtension, Action<string> onClosed, bool showHiddenFiles) => Instance.ShowSavePanel(filter, fileName, showOverwritePrompt, addExtension, onClosed, showHiddenFiles);

        /// <summary>
        /// The connections come from the caller, and the group and two private-vault flags are
        /// passed along with them.
        /// </summary>
        public static Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch) => Instance.ShowSelectCredentialsFromList(connections, group, promptFromPrivateVault, isPrivateVaultSearch);

        public static Connection ShowSelectEntry(Connection[] connections) => Instance.ShowSelectEntry(connections);

        /// <summary>
        /// The caller supplies the alternate hosts; the one chosen comes back as a string.
        /// </summary>
        public static string ShowSelectFromAlternateHostList(string[] hosts) => Instance.ShowSelectFromAlternateHostList(hosts);

        public static ReportDescriptor ShowSelectReport() => Instance.ShowSelectReport();

        /// <summary>
        /// isOpenWithParameters defaults to false; the answer comes back as an
        /// ISelectTemplateResult rather than a Connection.
        /// </summary>
        public static ISelectTemplateResult ShowSelectTemplate(Connection[] templates, bool allowUseCredentials, bool allowMultiSelect, bool isOpenWithParameters = false) => Instance.ShowSelectTemplate(templates, allowUseCredentials, allowMultiSelect, isOpenWithParameters);

        /// <summary>
        /// The List of OfflineChange is handed over directly, and showGoOffline is passed with it.
        /// </summary>
        public static bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline) => Instance.ShowSyncOfflineChanges(changes, showGoOffline);

        /// <summary>
        /// The three values prefill the login; the answer comes back as an IUserLoginResult.
        /// </summary>
        public static IUserLoginResult ShowUserLogin(string userName, string domain, string password) => Instance.ShowUserLogin(userName, domain, password);

        /// <summary>Asks the password of a vault; null or empty when cancelled.</summary>
        public static string ShowVaultLogin(string vaultName, Drawing.Image image) => Instance.ShowVaultLogin(vaultName, image);

        /// <summary>
        /// Takes no arguments and returns an IXmlMasterKeyLoginResult object.
        /// </summary>
        public static IXmlMasterKeyLoginResult ShowXmlMasteyKeyLogin() => Instance.ShowXmlMasteyKeyLogin();

        #endregion

        #region Credential vaults

        /// <summary>
        /// Account and Vault are written fully qualified because PasswordManagerAccess has an
        /// Account type per vault kind; LastPass and StickyPassword ones appear below as well.
        /// </summary>
        public static PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault) => Instance.SelectDashlaneEntry(vault);

        /// <summary>
        /// Many selectors below take the CredentialsConnection entry itself and let the service
        /// read the vault settings from it.
        /// </summary>
        public static ISelectPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentials) => Instance.SelectPasswordSafeEntry(credentials);

        public static AuthAnvilPasswordServerCredential ShowAuthAnvilPasswordServerMyAccountSettings(CredentialsConnection credentials) => Instance.ShowAuthAnvilPasswordServerMyAccountSettings(credentials);

        /// <summary>
        /// The MyAccountSettings members take no arguments here and return the service's bool.
        /// </summary>
        public static bool ShowAzureKeyVaultMyAccountSettings() => Instance.ShowAzureKeyVaultMyAccountSettings();

        public static bool ShowCyberArkAimMyAccountSettings() => Instance.ShowCyberArkAimMyAccountSettings();

        public static bool ShowCyberArkMyAccountSettings() => Instance.ShowCyberArkMyAccountSettings();

        public static bool ShowDashlaneMyAccountSettings() => Instance.ShowDashlaneMyAccountSettings();

        /// <summary>
        /// The DashlanePasscodeType picks the kind of passcode asked for; the reply comes back as
        /// an IDashlaneTwoFactorLoginResult.
        /// </summary>
        public static IDashlaneTwoFactorLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType) => Instance.ShowDashlaneTwoFactorLogin(passcodeType);

        public static bool ShowDPSMyAccountSettings() => Instance.ShowDPSMyAccountSettings();

        /// <summary>
        /// Takes no arguments; the outcome comes back as an IGoogleDriveLoginResult.
        /// </summary>
        public static IGoogleDriveLoginResult ShowGoogleDriveAuthentication() => Instance.ShowGoogleDriveAuthentication();

        public static bool ShowKeeperMyAccountSettings() => Instance.ShowKeeperMyAccountSettings();

        /// <summary>
        /// The account name is passed to prefill the login; the result is an ILastPassLoginResult.
        /// </summary>
        public static ILastPassLoginResult ShowLastPassLogin(string accountName) => Instance.ShowLastPassLogin(accountName);

        /// <summary>Asks a password under the given title; null when cancelled.</summary>
        public static string ShowLoginPassword(string title, IImage image = null) => Instance.ShowLoginPassword(title, image);

        public static bool ShowOnePasswordMyAccountSettings() => Instance.ShowOnePasswordMyAccountSettings();

        /// <summary>
        /// Returns the passphrase as a string; the value on cancel is whatever the service returns.
        /// </summary>
        public static string ShowPassPortalOrganizationPassphrase() => Instance.ShowPassPortalOrganizationPassphrase();

        /// <summary>
        /// The mode and the showRememberThisDevice flag are passed on unchanged.
        /// </summary>
        public static IPasswordManagerAccessCodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice) => Instance.ShowPasswordManagementTwoFactorLogin(mode, showRememberThisDevice);

        /// <summary>
        /// The device array and the three flags are passed in order, with no checks.
        /// </summary>
        public static IPasswordManagerAccessDuoResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.Common.DuoDevice[] devices, bool showRememberThisDevice, bool rememberThisDevice, bool showPasscode)
            => Instance.ShowPasswordManagerAccessDuo2FA(devices, showRememberThisDevice, rememberThisDevice, showPasscode);

        public static IPasswordManagerAccessCodeResult ShowPasswordManagerAccessOOB2FA(string message) => Instance.ShowPasswordManagerAccessOOB2FA(message);

        /// <summary>
        /// Takes the full token array alongside the token being edited, plus isNew and isReadOnly;
        /// the edited token is returned.
        /// </summary>
        public static PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken token, bool isNew, bool isReadOnly) => Instance.ShowPMProAccountEditor(tokens, token, isNew, isReadOnly);

        public static IAuthAnvilEntryResult ShowSelectAuthAnvilEntry(CredentialsConnection credentials) => Instance.ShowSelectAuthAnvilEntry(credentials);

        /// <summary>
        /// url, clientId and clientSecret are passed as plain strings for the service to use.
        /// </summary>
        public static ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientId, string clientSecret) => Instance.ShowSelectAzureKeyVaultEntry(url, clientId, clientSecret);

        /// <summary>
        /// The caller supplies the safes already loaded, along with the url, virtual directory and
        /// session token.
        /// </summary>
        public static ICyberArkAccountResult ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualDirectory, string sessionToken) => Instance.ShowSelectCyberArkAccount(safes, url, virtualDirectory, sessionToken);

        /// <summary>
        /// There are two overloads: one with accounts already loaded and an email, the other with
        /// the stored credentials entry.
        /// </summary>
        public static ISelectVaultEntryResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accounts, string email) => Instance.ShowSelectLastPassEntry(accounts, email);

        public static ISelectVaultEntryResult ShowSelectLastPassEntry(CredentialsConnection credentials) => Instance.ShowSelectLastPassEntry(credentials);

        /// <summary>
        /// Takes the database string and a Keychain from OnePasswordManagement.
        /// </summary>
        public static ISelectVaultEntryResult ShowSelectOnePasswordEntry(string database, OnePasswordManagement.Keychain keychain) => Instance.ShowSelectOnePasswordEntry(database, keychain);

        /// <summary>
        /// The vault list and session are passed to the service for it to read entries through.
        /// </summary>
        public static ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session) => Instance.ShowSelectOnePasswordWebEntry(vaults, session);

        /// <summary>
        /// The five values are passed in order, ending with the PassPortalRequestUserResult from an
        /// earlier request.
        /// </summary>
        public static ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string email, string masterPassword, string organizationPassphrase, PassPortalRequestUserResult requestUserResult)
            => Instance.ShowSelectPassPortalEntry(url, email, masterPassword, organizationPassphrase, requestUserResult);

        /// <summary>
        /// The two Passwordstate selectors return an int, unlike the neighbouring selectors that
        /// return result objects.
        /// </summary>
        public static int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentials, bool isReadOnly) => Instance.ShowSelectPasswordstatePasswordEntry(credentials, isReadOnly);

        public static int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentials, bool isReadOnly) => Instance.ShowSelectPasswordstatePasswordListEntry(credentials, isReadOnly);

        public static ISelectPleasantPasswordServerEntryResult ShowSelectPleasantPasswordServerEntry(CredentialsConnection credentials) => Instance.ShowSelectPleasantPasswordServerEntry(credentials);

        /// <summary>
        /// Takes no arguments and returns an ISelectPMProAccountResult.
        /// </summary>
        public static ISelectPMProAccountResult ShowSelectPMProAccount() => Instance.ShowSelectPMProAccount();

        public static ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection credentials) => Instance.ShowSelectPMProEntry(credentials);

        /// <summary>
        /// The caller supplies the SecretServerReader the service reads entries through.
        /// </summary>
        public static SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credentials, SecretServerReader reader) => Instance.ShowSelectSecretServerEntry(credentials, reader);

        /// <summary>
        /// userName and password are passed with the accounts already loaded and the account name.
        /// </summary>
        public static ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string userName, string password, PasswordManagerAccess.StickyPassword.Account[] accounts, string accountName)
            => Instance.ShowSelectStickyPasswordEntry(userName, password, accounts, accountName);

        public static ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentials) => Instance.ShowSelectTrueKeyEntry(credentials);

        /// <summary>
        /// Email, password and passphrase are passed as given; the choice comes back as an
        /// ISelectZohoVaultEntryResult.
        /// </summary>
        public static ISelectZohoVaultEntryResult ShowSelectZohoVaulEntry(string email, string password, string passphrase) => Instance.ShowSelectZohoVaulEntry(email, password, passphrase);

        /// <summary>
        /// Only the user name is passed to prefill the login; the answer comes back as an
        /// IUserLoginResult.
        /// </summary>
        public static IUserLoginResult ShowSshLogin(string userName) => Instance.ShowSshLogin(userName);

        public static IStickyPasswordLoginResult ShowStickyPasswordLogin() => Instance.ShowStickyPasswordLogin();

        /// <summary>
        /// usePersonalCredentials is passed with the host, API key and user name.
        /// </summary>
        public static ITeamPassCredentialsResult ShowTeamPassCredentialsSelection(string host, string apiKey, string userName, bool usePersonalCredentials) => Instance.ShowTeamPassCredentialsSelection(host, apiKey, userName, usePersonalCredentials);

        /// <summary>
        /// Like the file panels, this reports through onCompleted rather than a return value.
        /// </summary>
        public static void ShowTrueKeyUI(CredentialsConnection credentials, Action<ITrueKeyUIResult> onCompleted) => Instance.ShowTrueKeyUI(credentials, onCompleted);

        /// <summary>
        /// Takes no arguments; the answer comes back as an IPasswordLoginResult.
        /// </summary>
        public static IPasswordLoginResult ShowZohoLogin() => Instance.ShowZohoLogin();

        #endregion
    }
}
