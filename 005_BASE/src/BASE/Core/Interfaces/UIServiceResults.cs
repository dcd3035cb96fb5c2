using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    // What the user answered in the prompts and selection windows of IUIService.

    public interface IProgressWindow
    {
        void SetProgress(int value);
    }

    public interface ICredentialTypeResult
    {
        bool Canceled { get; }

        string ConnectionSubType { get; }

        CredentialResolverConnectionType CredentialType { get; }
    }

    public interface ISelectTemplateResult
    {
        DialogResult Result { get; }

        string TemplateId { get; }

        Guid[] TemplateIds { get; }

        bool UseCredentialsFromTemplate { get; }
    }

    public interface ISshLoginResult
    {
        bool Cancel { get; }

        string Password { get; }

        string UserName { get; }
    }

    public interface IUserLoginResult : ISshLoginResult
    {
        string Domain { get; }
    }

    public interface IXmlMasterKeyLoginResult
    {
        bool Canceled { get; }

        string MasterKey { get; }
    }

    public interface IPasswordSafeEntryResult
    {
        bool Canceled { get; }

        CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; }
    }

    public interface IDashlaneTwoFactorLoginResult
    {
        bool Canceled { get; }

        bool Remember { get; }

        string Result { get; }

        bool Retry { get; }
    }

    public interface IGoogleDriveAuthenticationResult
    {
        string RefreshToken { get; }

        bool Success { get; }
    }

    public interface ILastPassLoginResult
    {
        bool Canceled { get; }

        string Passphrase { get; }
    }

    public interface ITwoFactorCodeResult
    {
        bool Canceled { get; }

        string Result { get; }
    }

    public interface IDuoFactorResult
    {
        bool Canceled { get; }

        PasswordManagerAccess.LastPass.Ui.DuoDevice DuoDevice { get; }

        PasswordManagerAccess.LastPass.Ui.DuoFactor DuoFactor { get; }
    }

    public interface ISelectAzureKeyVaultResult
    {
        bool Canceled { get; }

        Microsoft.Azure.KeyVault.Models.SecretItem SelectedItem { get; }
    }

    public interface ISelectVaultEntryResult
    {
        bool Canceled { get; }

        string Name { get; }

        string UuId { get; }
    }

    public interface ISelectOnePasswordWebEntryResult
    {
        PasswordManagerAccess.OnePassword.Account Account { get; }

        bool Canceled { get; }

        string VaultID { get; }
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

    public interface ISelectPleasantPasswordServerEntryResult
    {
        bool Canceled { get; }

        string ID { get; }

        string Name { get; }
    }

    public interface ISelectStickyPasswordEntryResult
    {
        long AccountId { get; }

        bool Canceled { get; }

        string CredentialUsername { get; }
    }

    public interface ISelectTrueKeyEntryResult
    {
        bool Canceled { get; }

        PasswordManagerAccess.TrueKey.Account SelectedAccount { get; }
    }

    public interface ISelectZohoVaultEntryResult
    {
        PasswordManagerAccess.ZohoVault.Account Account { get; }

        bool Canceled { get; }
    }

    public interface ITeamPassCredentialsResult
    {
        string AccountID { get; }

        string AccountName { get; }

        bool Cancel { get; }

        string Login { get; }

        string Password { get; }
    }

    public interface ITrueKeyVaultResult
    {
        PasswordManagerAccess.TrueKey.Vault Vault { get; }
    }

    public interface IZohoLoginResult
    {
        bool Cancel { get; }

        string Password { get; }
    }
}

namespace Core
{
    // A comment (and ticket number) typed when a session opens or closes, or when a log entry is edited.
    public interface ILogOpenConnectionComment
    {
        bool Canceled { get; }

        string Message { get; }

        string TicketNumber { get; }
    }
}
