using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Client;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    // What the core asks of the user interface: messages and questions, prompts and selection windows, the main
    // form and its refreshes. The GTK client registers the implementation.
    public partial interface IUIService : IService
    {
        // State of the user interface.
        bool AllPhasesInitialized { get; }

        bool ControlPressed { get; }

        ITreeList CurrentTreeView { get; }

        IMainForm FrmMain { get; }

        bool IsShowGroupDetails { get; }

        bool MainFormCreated { get; }

        bool MainFormReady { get; set; }

        Theme Theme { get; }

        ViewMode ViewMode { get; }

        void ExitApplication();

        void Invoke(Action action);

        void LockUI();

        void RefreshDataSources();

        void RefreshView();

        void Sleep(int milliseconds);

        void UnlockUI();

        void UpdateNavigationTabLocation();

        // Messages and questions.
        void ShowAccessDenied(CanSaveResult canSaveResult);

        bool ShowConfirmationMessage(string message, bool defaultToYes = false, MessageBoxIcon icon = MessageBoxIcon.Question);

        void ShowErrorDetailMessage(Exception exception);

        void ShowErrorMessage(string message, bool logMessage = true);

        void ShowErrorMessage(string message, string details);

        void ShowExpiredSubscriptionMessage();

        void ShowFeatureNotSupported(string message);

        void ShowMessage(string message);

        void ShowMessageWithAction(string title, string message, string actionLabel, EventHandler action);

        bool ShowOKCancelConfirmationMessage(string message);

        DialogResult ShowOKCancelWarningMessage(string message);

        DialogResult ShowQuestionMessage(string message, string acceptLabel, string cancelLabel);

        void ShowSilentErrorMessage(string message);

        ISystemMessageResult ShowSystemMessage(string message);

        void ShowValidationMessage(string message);

        void ShowWarningMessage(string message, bool logMessage = true);

        DialogResult ShowYesNoCancelErrorMessage(string message);

        DialogResult ShowYesNoCancelMessage(IImage image, string message, string yesLabel, string noLabel, string cancelLabel = null);

        DialogResult ShowYesNoCancelWarningMessage(string message);

        DialogResult ShowYesNoQuestionMessage(string message);

        DialogResult ShowYesNoWarningMessage(string message);

        // Progress.
        void HideWaitProgress();

        void ShowWaitProgress(string message, int delay = 0);

        void ShowWaitProgress(string message, Action action);

        void ShowWaitProgress(string message, Action action, Action cancelAction);

        void ShowWaitProgress(string message, int maximum, Action<IProgressWindow> action);

        void ShowWaitingForPortKnock();

        // Files.
        void ShowOpenPanel(string filter, bool allowMultipleSelection, Action<string[]> onSelected, bool checkFileExists = true, bool showHiddenFiles = false);

        void ShowSavePanel(string filter, string fileName, bool showHiddenFiles, bool confirmOverwrite, Action<string> onSelected, bool selectFolder);

        // Entries, sessions and data sources.
        bool ConfigureGoogleAuthenticator(TwoFactorInfo twoFactorInfo, bool canConfigureLater);

        int GeneratePort(int[] ports, int[] excludedPorts = null);

        bool PromptBeforeConnectionMessage(ConnectionEvents events);

        bool PromptForCertificate(X509Certificate certificate, string server);

        Connection SelectCredential();

        ICredentialTypeResult SelectCredentialType();

        BaseConnectionDataSource SelectDataSource();

        string SelectHost(string host = null);

        string SelectVariable(SelectVariableParameter parameters);

        bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string loggedUserName, string connectionUserName, string machineName, string date, string prompt, string client);

        ConnectionEditorResult ShowConnectionEditor(ConnectionEditorParameters parameters);

        void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog);

        void ShowConnectionLogEntryView(ConnectionLogEntity connectionLog);

        Core.ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string connectionName, bool commentIsRequired, bool ticketNumberIsRequired, bool isCredentialViewed = false);

        void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog);

        Core.ILogOpenConnectionComment ShowConnectionStatusMessage(Connection connection, string message);

        void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource);

        void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache);

        Core.ILogOpenConnectionComment ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog);

        Core.ILogOpenConnectionComment ShowEditConnectionLogNote(ConnectionLogEntity connectionLog);

        Core.ILogOpenConnectionComment ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog);

        IOfflinePasswordResult ShowOfflinePassword(string password, bool canClear);

        string ShowRecordingFileNamePrompt(string fileName);

        Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch);

        Connection ShowSelectEntry(Connection[] connections);

        string ShowSelectFromAlternateHostList(string[] hosts);

        ReportDescriptor ShowSelectReport();

        ISelectTemplateResult ShowSelectTemplate(Connection[] templates, bool allowUseCredentialsFromTemplate, bool allowMultipleSelection, bool isOpenWithParameters = false);

        bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline);

        // Sign-ins.
        string ShowLoginPassword(string title, IImage image = null);

        ISshLoginResult ShowSshLogin(string userName);

        IUserLoginResult ShowUserLogin(string userName, string domain, string password);

        string ShowVaultLogin(string vaultName, Daldevel.Drawing.Image image);

        IXmlMasterKeyLoginResult ShowXmlMasteyKeyLogin();

        // Credential vaults.
        PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault);

        IPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentials);

        AuthAnvilPasswordServerCredential ShowAuthAnvilPasswordServerMyAccountSettings(CredentialsConnection credentials);

        bool ShowAzureKeyVaultMyAccountSettings();

        bool ShowCyberArkAimMyAccountSettings();

        bool ShowCyberArkMyAccountSettings();

        bool ShowDPSMyAccountSettings();

        bool ShowDashlaneMyAccountSettings();

        IDashlaneTwoFactorLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType);

        IGoogleDriveAuthenticationResult ShowGoogleDriveAuthentication();

        bool ShowKeeperMyAccountSettings();

        ILastPassLoginResult ShowLastPassLogin(string accountName);

        bool ShowOnePasswordMyAccountSettings();

        PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken token, bool isNew, bool tokenOnly);

        string ShowPassPortalOrganizationPassphrase();

        ITwoFactorCodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice);

        IDuoFactorResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.LastPass.Ui.DuoDevice[] devices, bool showPasscode, bool showRememberThisDevice, bool showPush);

        ITwoFactorCodeResult ShowPasswordManagerAccessOOB2FA(string method);

        IAuthAnvilEntryResult ShowSelectAuthAnvilEntry(CredentialsConnection credentials);

        ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientId, string clientSecret);

        CyberArkAccountV10 ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualDirectory, string sessionToken);

        ISelectVaultEntryResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accounts, string accountName);

        ISelectVaultEntryResult ShowSelectLastPassEntry(CredentialsConnection credentials);

        ISelectVaultEntryResult ShowSelectOnePasswordEntry(string database, OnePasswordManagement.Keychain keychain);

        ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session);

        PMProToken ShowSelectPMProAccount();

        ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection credentials);

        ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string userName, string password, string organizationPassphrase, PassPortalRequestUserResult requestUserResult);

        int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentials, bool throwOnError);

        int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentials, bool throwOnError);

        ISelectPleasantPasswordServerEntryResult ShowSelectPleasantPasswordServerEntry(CredentialsConnection credentials);

        SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credentials, SecretServerReader reader);

        ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string userName, string password, PasswordManagerAccess.StickyPassword.Account[] accounts, string accountName);

        ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentials);

        ISelectZohoVaultEntryResult ShowSelectZohoVaulEntry(string userName, string password, string passphrase);

        IStickyPasswordLoginResult ShowStickyPasswordLogin();

        ITeamPassCredentialsResult ShowTeamPassCredentialsSelection(string host, string apiKey, string userName, bool usePersonalCredentials);

        void ShowTrueKeyUI(CredentialsConnection credentials, Action<ITrueKeyVaultResult> onLoaded);

        IZohoLoginResult ShowZohoLogin();
    }
}
