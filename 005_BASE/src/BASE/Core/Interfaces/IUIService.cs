/*
 * Declares, as one part of a partial interface, what the core requests from the user interface.
 * Most members return the user's answer directly, as a bool, DialogResult, string, entry or result
 * interface. The open and save panels and ShowTrueKeyUI instead hand their result to a callback.
 * Callers that run on a pool thread, such as the update check, route their calls through Invoke.
 */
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
using OnePasswordManagement;

namespace Daldevel.RemoteDesktopManager.Services
{
    // What the core asks of the user interface (through Kernel.UIService): messages and questions, prompts and
    // selection windows, the main form and its refreshes. The GTK client registers the implementation.
    public partial interface IUIService : IService
    {
        // State of the user interface.
        bool AllPhasesInitialized { get; }

        bool ControlPressed { get; }

        Client.Views.Controls.ConnectionTreeView CurrentTreeView { get; }

        IMainForm FrmMain { get; }

        bool IsShowGroupDetails { get; }

        bool MainFormCreated { get; }

        /// <summary>
        /// The only settable member among the state properties here, so callers may write it as
        /// well as read it.
        /// </summary>
        bool MainFormReady { get; set; }

        Theme Theme { get; }

        ViewMode ViewMode { get; }

        void ExitApplication();

        /// <summary>
        /// The update check calls ShowErrorMessage, ShowMessage and ShowMessageWithAction inside
        /// Invoke from a Task.Run pool thread.
        /// </summary>
        void Invoke(Action action);

        void LockUI();

        void RefreshDataSources();

        void RefreshView();

        void Sleep(int milliseconds);

        void UnlockUI();

        void UpdateNavigationTabLocation();

        // Messages and questions.
        void ShowAccessDenied(CanSaveResult canSave);

        /// <summary>
        /// Returns a bool; defaultToNo and a Windows Forms MessageBoxIcon are passed along with the
        /// text.
        /// </summary>
        bool ShowConfirmationMessage(string message, bool defaultToNo, MessageBoxIcon icon);

        void ShowErrorDetailMessage(Exception exception);

        /// <summary>
        /// The web browser service passes false here when a URL cannot be parsed.
        /// </summary>
        void ShowErrorMessage(string message, bool writeToLog);

        /// <summary>
        /// Same name, but a caption string takes the place of the log flag.
        /// </summary>
        void ShowErrorMessage(string message, string caption);

        void ShowExpiredSubscriptionMessage();

        void ShowFeatureNotSupported(string message);

        void ShowMessage(string message);

        /// <summary>
        /// The update check passes UIResources.lblDownload as actionText and an EventHandler that
        /// opens the download page with the checkupdate campaign.
        /// </summary>
        void ShowMessageWithAction(string caption, string message, string actionText, EventHandler action);

        bool ShowOKCancelConfirmationMessage(string message);

        /// <summary>
        /// Returns a Windows Forms DialogResult, unlike ShowOKCancelConfirmationMessage above,
        /// which gives a bool.
        /// </summary>
        DialogResult ShowOKCancelWarningMessage(string message);

        DialogResult ShowQuestionMessage(string message, string yesText, string noText);

        void ShowSilentErrorMessage(string message);

        ISystemMessageResult ShowSystemMessage(string message);

        void ShowValidationMessage(string message);

        void ShowWarningMessage(string message, bool writeToLog);

        DialogResult ShowYesNoCancelErrorMessage(string message);

        /// <summary>
        /// Among these messages, the only one taking a caption and all three button texts.
        /// </summary>
        DialogResult ShowYesNoCancelMessage(string caption, string message, string yesText, string noText, string cancelText);

        DialogResult ShowYesNoCancelWarningMessage(string message);

        DialogResult ShowYesNoQuestionMessage(string message);

        DialogResult ShowYesNoWarningMessage(string message);

        // Progress.
        void HideWaitProgress();

        /// <summary>
        /// These four overloads take a delay, an action, an action with a cancelAction, or a
        /// maximum with an action that receives the IProgressWindow.
        /// </summary>
        void ShowWaitProgress(string message, int delay);

        void ShowWaitProgress(string message, Action action);

        void ShowWaitProgress(string message, Action action, Action cancelAction);

        void ShowWaitProgress(string message, int maximum, Action<IProgressWindow> action);

        void ShowWaitingForPortKnock();

        // Entries, data sources, files.
        bool ConfigureGoogleAuthenticator(TwoFactorInfo info, bool isNew);

        /// <summary>
        /// Takes the ports to leave out and a host, and returns the chosen port as an int.
        /// </summary>
        int GeneratePort(int[] excludedPorts, string host);

        bool PromptBeforeConnectionMessage(ConnectionEvents events);

        bool PromptForCertificate(X509Certificate certificate, string server);

        Connection SelectCredential();

        ICredentialTypeResult SelectCredentialType();

        BaseConnectionDataSource SelectDataSource();

        string SelectHost(string host);

        string SelectVariable(SelectVariableParameter parameters);

        /// <summary>
        /// All context for the already-opened confirmation, including the date, arrives as strings.
        /// </summary>
        bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string loggedUser, string connectionUsername, string machineName, string date, string prompt, string client);

        object ShowConnectionEditor(IConnectionEditorParameters parameters);

        void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog);

        void ShowConnectionLogEntryView(ConnectionLogEntity connectionLog);

        ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string name, bool commentRequired, bool ticketNumberRequired, bool isCredentialViewed);

        void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog);

        IConnectionLogResult ShowConnectionStatusMessage(Connection connection, string message);

        void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource);

        void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache);

        IConnectionLogResult ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog);

        IConnectionLogResult ShowEditConnectionLogNote(ConnectionLogEntity connectionLog);

        IConnectionLogResult ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog);

        IOfflinePasswordResult ShowOfflinePassword(string password, bool isNew);

        /// <summary>
        /// The open panel does not return the selection; onClosed receives the chosen paths as a
        /// string array.
        /// </summary>
        void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> onClosed);

        /// <summary>Open panel with one extension (empty: any file).</summary>
        void ShowOpenPanel(string filter, bool multiSelect, Action<string[]> onClosed);

        /// <summary>
        /// Adds checkFileExists and showHiddenFiles to the array-filter overload.
        /// </summary>
        void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> onClosed, bool checkFileExists, bool showHiddenFiles);

        string ShowRecordingFileNamePrompt(string fileName);

        /// <summary>
        /// The chosen file name reaches onClosed as one string; the second overload adds
        /// showHiddenFiles.
        /// </summary>
        void ShowSavePanel(string[] filter, string fileName, bool showOverwritePrompt, bool addExtension, Action<string> onClosed);

        void ShowSavePanel(string[] filter, string fileName, bool showOverwritePrompt, bool addExtension, Action<string> onClosed, bool showHiddenFiles);

        Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch);

        Connection ShowSelectEntry(Connection[] connections);

        string ShowSelectFromAlternateHostList(string[] hosts);

        ReportDescriptor ShowSelectReport();

        /// <summary>
        /// Takes the templates with flags for using credentials, multiple selection and opening
        /// with parameters, and returns an ISelectTemplateResult.
        /// </summary>
        ISelectTemplateResult ShowSelectTemplate(Connection[] templates, bool allowUseCredentials, bool allowMultiSelect, bool isOpenWithParameters);

        /// <summary>
        /// Receives the pending offline changes as a List, with showGoOffline passed alongside, and
        /// returns a bool.
        /// </summary>
        bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline);

        IUserLoginResult ShowUserLogin(string userName, string domain, string password);

        /// <summary>
        /// Takes a Daldevel.Drawing.Image, not an IImage as ShowLoginPassword does.
        /// </summary>
        string ShowVaultLogin(string vaultName, Daldevel.Drawing.Image image);

        IXmlMasterKeyLoginResult ShowXmlMasteyKeyLogin();

        // Credential vaults.
        PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault);

        ISelectPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentials);

        AuthAnvilPasswordServerCredential ShowAuthAnvilPasswordServerMyAccountSettings(CredentialsConnection credentials);

        bool ShowAzureKeyVaultMyAccountSettings();

        bool ShowCyberArkAimMyAccountSettings();

        bool ShowCyberArkMyAccountSettings();

        bool ShowDashlaneMyAccountSettings();

        IDashlaneTwoFactorLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType);

        bool ShowDPSMyAccountSettings();

        IGoogleDriveLoginResult ShowGoogleDriveAuthentication();

        bool ShowKeeperMyAccountSettings();

        ILastPassLoginResult ShowLastPassLogin(string accountName);

        /// <summary>
        /// Returns the typed text as a string. The web browser service passes an item's name, or
        /// its HTML control ID when the name is empty, as the title and null as the image, and
        /// stores the result as the item's resolved value.
        /// </summary>
        string ShowLoginPassword(string title, IImage image);

        bool ShowOnePasswordMyAccountSettings();

        string ShowPassPortalOrganizationPassphrase();

        IPasswordManagerAccessCodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice);

        IPasswordManagerAccessDuoResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.Common.DuoDevice[] devices, bool showRememberThisDevice, bool rememberThisDevice, bool showPasscode);

        IPasswordManagerAccessCodeResult ShowPasswordManagerAccessOOB2FA(string message);

        /// <summary>
        /// Receives all tokens together with the one to edit and the isNew and isReadOnly flags.
        /// </summary>
        PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken token, bool isNew, bool isReadOnly);

        IAuthAnvilEntryResult ShowSelectAuthAnvilEntry(CredentialsConnection credentials);

        ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientId, string clientSecret);

        ICyberArkAccountResult ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualDirectory, string sessionToken);

        /// <summary>
        /// Two overloads: one takes the accounts and email already loaded, the other the
        /// credentials entry.
        /// </summary>
        ISelectVaultEntryResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accounts, string email);

        ISelectVaultEntryResult ShowSelectLastPassEntry(CredentialsConnection credentials);

        ISelectVaultEntryResult ShowSelectOnePasswordEntry(string database, OnePasswordManagement.Keychain keychain);

        ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session);

        ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string email, string masterPassword, string organizationPassphrase, PassPortalRequestUserResult requestUserResult);

        /// <summary>
        /// Both Passwordstate selectors return an int, not a result object.
        /// </summary>
        int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentials, bool isReadOnly);

        int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentials, bool isReadOnly);

        ISelectPleasantPasswordServerEntryResult ShowSelectPleasantPasswordServerEntry(CredentialsConnection credentials);

        ISelectPMProAccountResult ShowSelectPMProAccount();

        ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection credentials);

        SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credentials, SecretServerReader reader);

        ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string userName, string password, PasswordManagerAccess.StickyPassword.Account[] accounts, string accountName);

        ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentials);

        ISelectZohoVaultEntryResult ShowSelectZohoVaulEntry(string email, string password, string passphrase);

        IUserLoginResult ShowSshLogin(string userName);

        IStickyPasswordLoginResult ShowStickyPasswordLogin();

        ITeamPassCredentialsResult ShowTeamPassCredentialsSelection(string host, string apiKey, string userName, bool usePersonalCredentials);

        /// <summary>
        /// Returns nothing; the result arrives through onCompleted.
        /// </summary>
        void ShowTrueKeyUI(CredentialsConnection credentials, Action<ITrueKeyUIResult> onCompleted);

        IPasswordLoginResult ShowZohoLogin();
    }
}
