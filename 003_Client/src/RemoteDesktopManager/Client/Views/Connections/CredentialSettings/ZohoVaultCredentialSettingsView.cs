/*
 * Edits Zoho Vault credentials: email, password, ask-password option, passphrase, account and
 * list-prompt option. The constructor binds the widgets, attaches separate visibility toggles to
 * the password and passphrase entries, and loads the stored values. Save and OnBrowseAccount share
 * ValidateCredentials. OnBrowseAccount opens the vault with the form's values or a one-time login
 * password, lets the user pick an entry, and writes the entry's ID straight to the credentials
 * while showing its name. Save then stores the remaining fields. It clears the password or account
 * values when their prompt options are on.
 */
namespace Client.Views.Connections.CredentialSettings;

using System;

using Gtk;

using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Daldevel.Utils;

using Resx = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using Widget = Gtk.Widget;

[EditorForTypeDescriptorAttribute(typeof(ZohoVaultCredentialResolverConnectionTypeDescriptor))]
public class ZohoVaultCredentialSettingsView : Grid, ISettingPage
{
#pragma warning disable 649
    [Builder.ObjectAttribute] private readonly Entry txtEmail;
    [Builder.ObjectAttribute] private readonly Entry txtPassword;
    [Builder.ObjectAttribute] private readonly CheckButton chkAskPassword;
    [Builder.ObjectAttribute] private readonly Entry txtPassphrase;
    [Builder.ObjectAttribute] private readonly Entry txtAccountName;
    [Builder.ObjectAttribute] private readonly CheckButton chkPromptList;
    [Builder.ObjectAttribute] private readonly SizeGroup sgPassword;
    [Builder.ObjectAttribute] private readonly SizeGroup sgAccount;
#pragma warning restore 649

    private readonly Connection connection;

    public ZohoVaultCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.ZohoVaultCredentialSettingsView")) { }

    private ZohoVaultCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
    {
        builder.Autoconnect(this);
        this.Translate();
        this.connection = connection;

        // Each entry gets its own visibility button from its own raw builder object, so the
        // password and passphrase are shown or hidden independently.
        PasswordVisibilityButton passwordVisibilityButton = new (builder.GetRawObject("butPasswordVisibility"), new [] { this.txtPassword });
        passwordVisibilityButton.Connection = this.connection;

        PasswordVisibilityButton passphraseVisibilityButton = new (builder.GetRawObject("butPassphraseVisibility"), new [] { this.txtPassphrase });
        passphraseVisibilityButton.Connection = this.connection;

        this.LoadSettings();
    }

    public bool Save()
    {
        if (!this.ValidateCredentials())
        {
            return false;
        }

        // An account name is required unless the list is prompted at use time.
        if (!this.chkPromptList.Active && string.IsNullOrEmpty(this.txtAccountName.Text))
        {
            UIService.ShowErrorMessage(Resx.YouMustSelectAnAccount);
            return false;
        }

        // When the password is asked each time, none is stored, even if one was typed.
        if (this.chkAskPassword.Active)
        {
            this.txtPassword.Text = string.Empty;
        }

        if (this.chkPromptList.Active)
        {
            this.txtAccountName.Text = string.Empty;
            // The account ID lives only on the credentials, set by OnBrowseAccount, so it is
            // cleared here directly along with the shown name.
            this.connection.Credentials.ZohoVaultAccountID = string.Empty;
        }

        this.connection.Credentials.ZohoVaultUsername = this.txtEmail.Text;
        this.connection.Credentials.ZohoVaultPassword = this.txtPassword.Text;
        this.connection.Credentials.ZohoVaultAlwaysPromptForPassword = this.chkAskPassword.Active;
        this.connection.Credentials.ZohoVaultPassphrase = this.txtPassphrase.Text;
        this.connection.Credentials.ZohoVaultAccountName = this.txtAccountName.Text;
        this.connection.Credentials.ZohoVaultAlwaysPromptWithList = this.chkPromptList.Active;

        return true;
    }

    private void LoadSettings()
    {
        this.txtEmail.Text = this.connection.Credentials.ZohoVaultUsername;
        this.txtPassword.Text = this.connection.Credentials.ZohoVaultPassword;
        this.chkAskPassword.Active = this.connection.Credentials.ZohoVaultAlwaysPromptForPassword;
        this.txtPassphrase.Text = this.connection.Credentials.ZohoVaultPassphrase;
        // The account ID has no entry and is not loaded; it keeps its stored value until a browse
        // or a save with the list prompt on changes it.
        this.txtAccountName.Text = this.connection.Credentials.ZohoVaultAccountName;
        this.chkPromptList.Active = this.connection.Credentials.ZohoVaultAlwaysPromptWithList;
    }

    /// <summary>
    /// The checks run in order: email, then password (only when it is not asked at use time), then
    /// passphrase. The first failure shows its message and returns false.
    /// </summary>
    private bool ValidateCredentials()
    {
        if (string.IsNullOrEmpty(this.txtEmail.Text))
        {
            UIService.ShowErrorMessage(Resx.TheUserNameIsRequired);
            return false;
        }

        if (!this.chkAskPassword.Active && string.IsNullOrEmpty(this.txtPassword.Text))
        {
            UIService.ShowErrorMessage(Resx.ThePasswordIsRequired);
            return false;
        }

        if (string.IsNullOrEmpty(this.txtPassphrase.Text))
        {
            UIService.ShowErrorMessage(Resx.ThePassphraseIsRequired);
            return false;
        }

        return true;
    }

    private void OnPasswordGenerator(object sender, EventArgs args)
    {
        var password = UIManager.ShowPasswordGenerator(checkForProfile: true);
        // An empty or null generator result keeps the current password.
        this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
    }

    /// <summary>
    /// The passphrase uses the same password generator, and an empty result likewise keeps the
    /// current text.
    /// </summary>
    private void OnPassphraseGenerator(object sender, EventArgs args)
    {
        var passphrase = UIManager.ShowPasswordGenerator(checkForProfile: true);
        this.txtPassphrase.Text = !string.IsNullOrEmpty(passphrase) ? passphrase : this.txtPassphrase.Text;
    }

    /// <summary>
    /// Every widget in sgPassword is disabled while the password is asked at use time.
    /// </summary>
    private void OnAskPasswordToggle(object sender, EventArgs args)
    {
        this.sgPassword.Widgets.ForEach(widget =>
        {
            widget.Sensitive = !this.chkAskPassword.Active;
        });
    }

    /// <summary>
    /// Every widget in sgAccount is disabled while the list is prompted at use time.
    /// </summary>
    private void OnPromptWithListToggle(object sender, EventArgs args)
    {
        this.sgAccount.Widgets.ForEach(widget =>
        {
            widget.Sensitive = !this.chkPromptList.Active;
        });
    }

    private void OnBrowseAccount(object sender, EventArgs args)
    {
        if (!this.ValidateCredentials())
        {
            return;
        }

        // Starts from the typed password, which is replaced when the password is asked at use
        // time.
        var password = this.txtPassword.Text;

        if (this.chkAskPassword.Active)
        {
            // The login dialog's password is used only for this lookup and is never put in
            // txtPassword or the credentials.
            var loginResult = UIService.ShowZohoLogin();

            if (loginResult.Cancel)
            {
                return;
            }

            password = loginResult.Password;
        }

        // If the vault cannot be initialised with these values, the browse stops before the entry
        // dialog opens and nothing changes.
        if (!ZohoVaultService.InitializeVault(this.txtEmail.Text, password, this.txtPassphrase.Text))
        {
            return;
        }
        
        var result = UIService.ShowSelectZohoVaulEntry(this.txtEmail.Text, password, this.txtPassphrase.Text);
        
        if (result.Canceled)
        {
            return;
        }
        
        var account = result.Account;
        
        // A confirmed dialog with no entry leaves both the shown name and the stored ID unchanged.
        if (account == null)
        {
            return;
        }
        
        // The ID is written to the connection at once, before Save runs, while the name only
        // appears in the entry until Save stores it.
        this.connection.Credentials.ZohoVaultAccountID = account.Id;
        this.txtAccountName.Text = account.Name;
    }
}
