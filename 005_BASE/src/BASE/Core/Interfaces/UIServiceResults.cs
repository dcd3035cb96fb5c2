// Answers of the dialogs that Kernel.UIService opens (see IUIService): what the user chose, or that he cancelled.
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICredentialTypeResult
    {
        bool Canceled { get; }
        string ConnectionSubType { get; }
        CredentialResolverConnectionType CredentialType { get; }
    }

    /// <summary>
    /// The outcome is a WinForms DialogResult rather than a cancel flag, so callers test that value
    /// to learn whether the user confirmed.
    /// </summary>
    public interface ISelectTemplateResult
    {
        DialogResult Result { get; }
        string TemplateId { get; }
        /// <summary>
        /// The template identifiers come as Guids here, while TemplateId carries a single
        /// identifier as a string.
        /// </summary>
        System.Guid[] TemplateIds { get; }
        bool UseCredentialsFromTemplate { get; }
    }

    /// <summary>
    /// The cancel member here is named Cancel, not Canceled as in most results below, so code
    /// reading several result kinds must use each interface's own name.
    /// </summary>
    public interface IUserLoginResult
    {
        bool Cancel { get; }
        string Domain { get; }
        string Password { get; }
        string UserName { get; }
    }

    public interface IPasswordLoginResult
    {
        bool Cancel { get; }
        string Password { get; }
    }

    /// <summary>
    /// AccountID and AccountName name the account the credential belongs to. ID, Login and Password
    /// describe the chosen credential itself.
    /// </summary>
    public interface ITeamPassCredentialsResult
    {
        string AccountID { get; }

        string AccountName { get; }
        bool Cancel { get; }
        string ID { get; }
        string Login { get; }
        string Password { get; }
    }

    public interface ISelectPasswordSafeEntryResult
    {
        bool Canceled { get; }
        CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; }
    }

    public interface ISelectVaultEntryResult
    {
        bool Canceled { get; }
        string Name { get; }
        string UuId { get; }
    }

    public interface ISelectPleasantPasswordServerEntryResult
    {
        bool Canceled { get; }
        string ID { get; }
        string Name { get; }
    }

    public interface ISelectPassPortalEntryResult
    {
        bool Canceled { get; }
        string ClientID { get; }
        string ClientName { get; }
        string CredentialName { get; }
        string Description { get; }
        string ID { get; }
        string Username { get; }
    }

    /// <summary>
    /// Adds a token to the members inherited from ISelectPMProEntry and declares no cancel flag of
    /// its own.
    /// </summary>
    public interface ISelectPMProAccountResult : ISelectPMProEntry
    {
        PMProToken Token { get; }
    }

    /// <summary>
    /// The account identifier is a long here, unlike the string identifiers of the other entry
    /// results.
    /// </summary>
    public interface ISelectStickyPasswordEntryResult
    {
        long AccountId { get; }
        bool Canceled { get; }
        string CredentialUsername { get; }
    }

    public interface ISelectOnePasswordWebEntryResult
    {
        PasswordManagerAccess.OnePassword.Account Account { get; }
        bool Canceled { get; }
        string VaultID { get; }
    }

    public interface ISelectTrueKeyEntryResult
    {
        bool Canceled { get; }
        PasswordManagerAccess.TrueKey.Account SelectedAccount { get; }
    }

    /// <summary>
    /// There is no cancel member: the Vault alone is the answer.
    /// </summary>
    public interface ITrueKeyUIResult
    {
        PasswordManagerAccess.TrueKey.Vault Vault { get; }
    }

    public interface ISelectZohoVaultEntryResult
    {
        PasswordManagerAccess.ZohoVault.Account Account { get; }
        bool Canceled { get; }
    }

    public interface ILastPassLoginResult
    {
        bool Canceled { get; }
        string Passphrase { get; }
    }

    /// <summary>
    /// Retry and Canceled are separate flags, so a caller can ask again without treating the answer
    /// as a cancel. Remember is a separate choice from the code in Result.
    /// </summary>
    public interface IDashlaneTwoFactorLoginResult
    {
        bool Canceled { get; }
        bool Remember { get; }
        string Result { get; }
        bool Retry { get; }
    }

    public interface IPasswordManagerAccessCodeResult
    {
        bool Canceled { get; }
        string Result { get; }
    }

    /// <summary>
    /// Carries the Duo device and factor the user picked, both as types of the password manager
    /// access library.
    /// </summary>
    public interface IPasswordManagerAccessDuoResult
    {
        bool Canceled { get; }
        PasswordManagerAccess.Common.DuoDevice DuoDevice { get; }
        PasswordManagerAccess.Common.DuoFactor DuoFactor { get; }
    }

    /// <summary>
    /// Reports Success instead of a cancel flag. RefreshToken carries the token the login produced.
    /// </summary>
    public interface IGoogleDriveLoginResult
    {
        string RefreshToken { get; }
        bool Success { get; }
    }

    public interface IXmlMasterKeyLoginResult
    {
        bool Canceled { get; }
        string MasterKey { get; }
    }

    /// <summary>
    /// This result has no cancel or success member, only the chosen account's identifier, user name
    /// and domain.
    /// </summary>
    public interface ICyberArkAccountResult
    {
        string Domain { get; }
        string ID { get; }
        string Username { get; }
    }
}

namespace Core
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>The comment (and ticket number) asked when a session opens or a credential is viewed.</summary>
    public interface ILogOpenConnectionComment : Daldevel.RemoteDesktopManager.Services.IConnectionLogResult
    {
    }

    /// <summary>
    /// Unlike the other results, this one lives in the Core namespace. The selection is a secret
    /// item of the Azure Key Vault models library.
    /// </summary>
    public interface ISelectAzureKeyVaultResult
    {
        bool Canceled { get; }
        Microsoft.Azure.KeyVault.Models.SecretItem SelectedItem { get; }
    }
}

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The window of a long task run by Kernel.UIService.ShowWaitProgress: shows how far it is.</summary>
    public interface IProgressWindow
    {
        /// <summary>Sets the current step (0 to the maximum given when the window was opened).</summary>
        void SetProgress(int value);
    }
}
