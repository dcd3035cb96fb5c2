namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Client;
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business.SecretServer;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Forms;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    using System;

    // Static access to the registered IUIService (see ServiceContainer).
    public static class UIService
    {
        public static IUIService Instance => ServiceContainer.Resolve<IUIService>();

        public static bool AllPhasesInitialized
        {
            get => Instance.AllPhasesInitialized;
        }

        public static bool ControlPressed
        {
            get => Instance.ControlPressed;
        }

        public static ITreeList CurrentTreeView
        {
            get => Instance.CurrentTreeView;
        }

        public static IMainForm FrmMain
        {
            get => Instance.FrmMain;
        }

        public static bool IsShowGroupDetails
        {
            get => Instance.IsShowGroupDetails;
        }

        public static bool MainFormCreated
        {
            get => Instance.MainFormCreated;
        }

        public static bool MainFormReady
        {
            get => Instance.MainFormReady;
            set => Instance.MainFormReady = value;
        }

        public static Theme Theme
        {
            get => Instance.Theme;
        }

        public static ViewMode ViewMode
        {
            get => Instance.ViewMode;
        }

        public static void ExitApplication() => Instance.ExitApplication();

        public static void Invoke(Action action) => Instance.Invoke(action);

        public static void LockUI() => Instance.LockUI();

        public static void RefreshDataSources() => Instance.RefreshDataSources();

        public static void RefreshView() => Instance.RefreshView();

        public static void Sleep(int milliseconds) => Instance.Sleep(milliseconds);

        public static void UnlockUI() => Instance.UnlockUI();

        public static void UpdateNavigationTabLocation() => Instance.UpdateNavigationTabLocation();

        public static void ShowAccessDenied(CanSaveResult canSaveResult) => Instance.ShowAccessDenied(canSaveResult);

        public static bool ShowConfirmationMessage(string message, bool defaultToYes = false, MessageBoxIcon icon = MessageBoxIcon.Question) => Instance.ShowConfirmationMessage(message, defaultToYes, icon);

        public static void ShowErrorDetailMessage(Exception exception) => Instance.ShowErrorDetailMessage(exception);

        public static void ShowErrorMessage(string message, bool logMessage = true) => Instance.ShowErrorMessage(message, logMessage);

        public static void ShowErrorMessage(string message, string details) => Instance.ShowErrorMessage(message, details);

        public static void ShowExpiredSubscriptionMessage() => Instance.ShowExpiredSubscriptionMessage();

        public static void ShowFeatureNotSupported(string message) => Instance.ShowFeatureNotSupported(message);

        public static void ShowMessage(string message) => Instance.ShowMessage(message);

        public static void ShowMessageWithAction(string title, string message, string actionLabel, EventHandler action) => Instance.ShowMessageWithAction(title, message, actionLabel, action);

        public static bool ShowOKCancelConfirmationMessage(string message) => Instance.ShowOKCancelConfirmationMessage(message);

        public static DialogResult ShowOKCancelWarningMessage(string message) => Instance.ShowOKCancelWarningMessage(message);

        public static DialogResult ShowQuestionMessage(string message, string acceptLabel, string cancelLabel) => Instance.ShowQuestionMessage(message, acceptLabel, cancelLabel);

        public static void ShowSilentErrorMessage(string message) => Instance.ShowSilentErrorMessage(message);

        public static ISystemMessageResult ShowSystemMessage(string message) => Instance.ShowSystemMessage(message);

        public static void ShowValidationMessage(string message) => Instance.ShowValidationMessage(message);

        public static void ShowWarningMessage(string message, bool logMessage = true) => Instance.ShowWarningMessage(message, logMessage);

        public static DialogResult ShowYesNoCancelErrorMessage(string message) => Instance.ShowYesNoCancelErrorMessage(message);

        public static DialogResult ShowYesNoCancelMessage(IImage image, string message, string yesLabel, string noLabel, string cancelLabel = null) => Instance.ShowYesNoCancelMessage(image, message, yesLabel, noLabel, cancelLabel);

        public static DialogResult ShowYesNoCancelWarningMessage(string message) => Instance.ShowYesNoCancelWarningMessage(message);

        public static DialogResult ShowYesNoQuestionMessage(string message) => Instance.ShowYesNoQuestionMessage(message);

        public static DialogResult ShowYesNoWarningMessage(string message) => Instance.ShowYesNoWarningMessage(message);

        public static void HideWaitProgress() => Instance.HideWaitProgress();

        public static void ShowWaitProgress(string message, int delay = 0) => Instance.ShowWaitProgress(message, delay);

        public static void ShowWaitProgress(string message, Action action) => Instance.ShowWaitProgress(message, action);

        public static void ShowWaitProgress(string message, Action action, Action cancelAction) => Instance.ShowWaitProgress(message, action, cancelAction);

        public static void ShowWaitProgress(string message, int maximum, Action<IProgressWindow> action) => Instance.ShowWaitProgress(message, maximum, action);

        public static void ShowWaitingForPortKnock() => Instance.ShowWaitingForPortKnock();

        public static void ShowOpenPanel(string filter, bool allowMultipleSelection, Action<string[]> onSelected, bool checkFileExists = true, bool showHiddenFiles = false) => Instance.ShowOpenPanel(filter, allowMultipleSelection, onSelected, checkFileExists, showHiddenFiles);

        public static void ShowSavePanel(string filter, string fileName, bool showHiddenFiles, bool confirmOverwrite, Action<string> onSelected, bool selectFolder) => Instance.ShowSavePanel(filter, fileName, showHiddenFiles, confirmOverwrite, onSelected, selectFolder);

        public static bool ConfigureGoogleAuthenticator(TwoFactorInfo twoFactorInfo, bool canConfigureLater) => Instance.ConfigureGoogleAuthenticator(twoFactorInfo, canConfigureLater);

        public static int GeneratePort(int[] ports, int[] excludedPorts = null) => Instance.GeneratePort(ports, excludedPorts);

        public static bool PromptBeforeConnectionMessage(ConnectionEvents events) => Instance.PromptBeforeConnectionMessage(events);

        public static bool PromptForCertificate(X509Certificate certificate, string server) => Instance.PromptForCertificate(certificate, server);

        public static Connection SelectCredential() => Instance.SelectCredential();

        public static ICredentialTypeResult SelectCredentialType() => Instance.SelectCredentialType();

        public static BaseConnectionDataSource SelectDataSource() => Instance.SelectDataSource();

        public static string SelectHost(string host = null) => Instance.SelectHost(host);

        public static string SelectVariable(SelectVariableParameter parameters) => Instance.SelectVariable(parameters);

        public static bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string loggedUserName, string connectionUserName, string machineName, string date, string prompt, string client) => Instance.ShowConnectionAlreadyOpenedConfirmation(connection, userName, loggedUserName, connectionUserName, machineName, date, prompt, client);

        public static ConnectionEditorResult ShowConnectionEditor(ConnectionEditorParameters parameters) => Instance.ShowConnectionEditor(parameters);

        public static void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog) => Instance.ShowConnectionLogClosePrompt(connectionLog);

        public static void ShowConnectionLogEntryView(ConnectionLogEntity connectionLog) => Instance.ShowConnectionLogEntryView(connectionLog);

        public static Core.ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string connectionName, bool commentIsRequired, bool ticketNumberIsRequired, bool isCredentialViewed = false) => Instance.ShowConnectionLogOpenConnectionCommentView(connectionName, commentIsRequired, ticketNumberIsRequired, isCredentialViewed);

        public static void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog) => Instance.ShowConnectionLogOpenPrompt(connectionLog);

        public static Core.ILogOpenConnectionComment ShowConnectionStatusMessage(Connection connection, string message) => Instance.ShowConnectionStatusMessage(connection, message);

        public static void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource) => Instance.ShowDiagnoseMCDFOfflineCache(dataSource);

        public static void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache) => Instance.ShowDiagnoseSQLiteOfflineCache(dataSource, cache);

        public static Core.ILogOpenConnectionComment ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog) => Instance.ShowEditConnectionLogCloseConnectionCommentView(connectionLog);

        public static Core.ILogOpenConnectionComment ShowEditConnectionLogNote(ConnectionLogEntity connectionLog) => Instance.ShowEditConnectionLogNote(connectionLog);

        public static Core.ILogOpenConnectionComment ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog) => Instance.ShowEditConnectionLogOpenConnectionComment(connectionLog);

        public static IOfflinePasswordResult ShowOfflinePassword(string password, bool canClear) => Instance.ShowOfflinePassword(password, canClear);

        public static string ShowRecordingFileNamePrompt(string fileName) => Instance.ShowRecordingFileNamePrompt(fileName);

        public static Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch) => Instance.ShowSelectCredentialsFromList(connections, group, promptFromPrivateVault, isPrivateVaultSearch);

        public static Connection ShowSelectEntry(Connection[] connections) => Instance.ShowSelectEntry(connections);

        public static string ShowSelectFromAlternateHostList(string[] hosts) => Instance.ShowSelectFromAlternateHostList(hosts);

        public static ReportDescriptor ShowSelectReport() => Instance.ShowSelectReport();

        public static ISelectTemplateResult ShowSelectTemplate(Connection[] templates, bool allowUseCredentialsFromTemplate, bool allowMultipleSelection, bool isOpenWithParameters = false) => Instance.ShowSelectTemplate(templates, allowUseCredentialsFromTemplate, allowMultipleSelection, isOpenWithParameters);

        public static bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline) => Instance.ShowSyncOfflineChanges(changes, showGoOffline);

        public static string ShowLoginPassword(string title, IImage image = null) => Instance.ShowLoginPassword(title, image);

        public static ISshLoginResult ShowSshLogin(string userName) => Instance.ShowSshLogin(userName);

        public static IUserLoginResult ShowUserLogin(string userName, string domain, string password) => Instance.ShowUserLogin(userName, domain, password);

        public static string ShowVaultLogin(string vaultName, Daldevel.Drawing.Image image) => Instance.ShowVaultLogin(vaultName, image);

        public static IXmlMasterKeyLoginResult ShowXmlMasteyKeyLogin() => Instance.ShowXmlMasteyKeyLogin();

        public static PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault) => Instance.SelectDashlaneEntry(vault);

        public static IPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentials) => Instance.SelectPasswordSafeEntry(credentials);

        public static AuthAnvilPasswordServerCredential ShowAuthAnvilPasswordServerMyAccountSettings(CredentialsConnection credentials) => Instance.ShowAuthAnvilPasswordServerMyAccountSettings(credentials);

        public static bool ShowAzureKeyVaultMyAccountSettings() => Instance.ShowAzureKeyVaultMyAccountSettings();

        public static bool ShowCyberArkAimMyAccountSettings() => Instance.ShowCyberArkAimMyAccountSettings();

        public static bool ShowCyberArkMyAccountSettings() => Instance.ShowCyberArkMyAccountSettings();

        public static bool ShowDPSMyAccountSettings() => Instance.ShowDPSMyAccountSettings();

        public static bool ShowDashlaneMyAccountSettings() => Instance.ShowDashlaneMyAccountSettings();

        public static IDashlaneTwoFactorLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType) => Instance.ShowDashlaneTwoFactorLogin(passcodeType);

        public static IGoogleDriveAuthenticationResult ShowGoogleDriveAuthentication() => Instance.ShowGoogleDriveAuthentication();

        public static bool ShowKeeperMyAccountSettings() => Instance.ShowKeeperMyAccountSettings();

        public static ILastPassLoginResult ShowLastPassLogin(string accountName) => Instance.ShowLastPassLogin(accountName);

        public static bool ShowOnePasswordMyAccountSettings() => Instance.ShowOnePasswordMyAccountSettings();

        public static PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken token, bool isNew, bool tokenOnly) => Instance.ShowPMProAccountEditor(tokens, token, isNew, tokenOnly);

        public static string ShowPassPortalOrganizationPassphrase() => Instance.ShowPassPortalOrganizationPassphrase();

        public static ITwoFactorCodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice) => Instance.ShowPasswordManagementTwoFactorLogin(mode, showRememberThisDevice);

        public static IDuoFactorResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.LastPass.Ui.DuoDevice[] devices, bool showPasscode, bool showRememberThisDevice, bool showPush) => Instance.ShowPasswordManagerAccessDuo2FA(devices, showPasscode, showRememberThisDevice, showPush);

        public static ITwoFactorCodeResult ShowPasswordManagerAccessOOB2FA(string method) => Instance.ShowPasswordManagerAccessOOB2FA(method);

        public static IAuthAnvilEntryResult ShowSelectAuthAnvilEntry(CredentialsConnection credentials) => Instance.ShowSelectAuthAnvilEntry(credentials);

        public static ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientId, string clientSecret) => Instance.ShowSelectAzureKeyVaultEntry(url, clientId, clientSecret);

        public static CyberArkAccountV10 ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualDirectory, string sessionToken) => Instance.ShowSelectCyberArkAccount(safes, url, virtualDirectory, sessionToken);

        public static ISelectVaultEntryResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accounts, string accountName) => Instance.ShowSelectLastPassEntry(accounts, accountName);

        public static ISelectVaultEntryResult ShowSelectLastPassEntry(CredentialsConnection credentials) => Instance.ShowSelectLastPassEntry(credentials);

        public static ISelectVaultEntryResult ShowSelectOnePasswordEntry(string database, OnePasswordManagement.Keychain keychain) => Instance.ShowSelectOnePasswordEntry(database, keychain);

        public static ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session) => Instance.ShowSelectOnePasswordWebEntry(vaults, session);

        public static PMProToken ShowSelectPMProAccount() => Instance.ShowSelectPMProAccount();

        public static ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection credentials) => Instance.ShowSelectPMProEntry(credentials);

        public static ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string userName, string password, string organizationPassphrase, PassPortalRequestUserResult requestUserResult) => Instance.ShowSelectPassPortalEntry(url, userName, password, organizationPassphrase, requestUserResult);

        public static int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentials, bool throwOnError) => Instance.ShowSelectPasswordstatePasswordEntry(credentials, throwOnError);

        public static int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentials, bool throwOnError) => Instance.ShowSelectPasswordstatePasswordListEntry(credentials, throwOnError);

        public static ISelectPleasantPasswordServerEntryResult ShowSelectPleasantPasswordServerEntry(CredentialsConnection credentials) => Instance.ShowSelectPleasantPasswordServerEntry(credentials);

        public static SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credentials, SecretServerReader reader) => Instance.ShowSelectSecretServerEntry(credentials, reader);

        public static ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string userName, string password, PasswordManagerAccess.StickyPassword.Account[] accounts, string accountName) => Instance.ShowSelectStickyPasswordEntry(userName, password, accounts, accountName);

        public static ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentials) => Instance.ShowSelectTrueKeyEntry(credentials);

        public static ISelectZohoVaultEntryResult ShowSelectZohoVaulEntry(string userName, string password, string passphrase) => Instance.ShowSelectZohoVaulEntry(userName, password, passphrase);

        public static IStickyPasswordLoginResult ShowStickyPasswordLogin() => Instance.ShowStickyPasswordLogin();

        public static ITeamPassCredentialsResult ShowTeamPassCredentialsSelection(string host, string apiKey, string userName, bool usePersonalCredentials) => Instance.ShowTeamPassCredentialsSelection(host, apiKey, userName, usePersonalCredentials);

        public static void ShowTrueKeyUI(CredentialsConnection credentials, Action<ITrueKeyVaultResult> onLoaded) => Instance.ShowTrueKeyUI(credentials, onLoaded);

        public static IZohoLoginResult ShowZohoLogin() => Instance.ShowZohoLogin();
    }
}
