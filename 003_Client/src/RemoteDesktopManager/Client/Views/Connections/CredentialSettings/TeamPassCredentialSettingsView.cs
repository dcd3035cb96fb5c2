/*
 * Edits the TeamPass settings of a credential connection: host, API key, personal-credential
 * option, username, account and list-prompt option. The constructor binds the widgets, attaches a
 * visibility toggle to the key entry, and copies the stored values in through LoadSettings. The
 * toggle handlers enable or disable the account controls. OnBrowseAccount fills the account name
 * and ID from a selection dialog. Save runs its checks in order and stops at the first failure
 * with a warning, writing nothing. When every check passes, it copies all seven values to
 * connection.Credentials.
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

[EditorForTypeDescriptorAttribute(typeof(TeamPassCredentialResolverConnectionTypeDescriptor))]
public class TeamPassCredentialSettingsView : Grid, ISettingPage
{
#pragma warning disable 649
    [Builder.ObjectAttribute] private readonly Entry txtHost;
    [Builder.ObjectAttribute] private readonly Entry txtKey;
    [Builder.ObjectAttribute] private readonly CheckButton chkUsePersonalCredentials;
    [Builder.ObjectAttribute] private readonly Entry txtUsername;
    [Builder.ObjectAttribute] private readonly Entry txtAccount;
    [Builder.ObjectAttribute] private readonly Entry txtAccountID;
    [Builder.ObjectAttribute] private readonly Button butBrowseAccount;
    [Builder.ObjectAttribute] private readonly CheckButton chkPromptList;
    [Builder.ObjectAttribute] private readonly SizeGroup sgAccountSettings;
#pragma warning restore 649

    private readonly Connection connection;

    public TeamPassCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.TeamPassCredentialSettingsView")) { }

    private TeamPassCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
    {
        builder.Autoconnect(this);
        this.Translate();
        this.connection = connection;

        // The button wraps the builder's raw "butKeyVisibility" object and controls only txtKey.
        // It also receives the connection.
        PasswordVisibilityButton visibilityButton = new (builder.GetRawObject("butKeyVisibility"), new [] { this.txtKey });
        visibilityButton.Connection = this.connection;

        this.LoadSettings();
    }

    public bool Save()
    {
        if (string.IsNullOrEmpty(this.txtHost.Text))
        {
            UIManager.ShowWarningMessage(Resx.TheHostIsRequired);
            return false;
        }

        // The API key is required only when personal credentials are off. With that box checked,
        // an empty key passes and is saved as empty.
        if (!this.chkUsePersonalCredentials.Active && string.IsNullOrEmpty(this.txtKey.Text))
        {
            UIManager.ShowWarningMessage(Resx.TheAPIKeyIsRequired);
            return false;
        }

        // The username is required in both modes.
        if (string.IsNullOrEmpty(this.txtUsername.Text))
        {
            UIManager.ShowWarningMessage(Resx.TheUserNameIsRequired);
            return false;
        }

        // An account must be chosen unless the list prompt is on.
        if (!this.chkPromptList.Active && string.IsNullOrEmpty(this.txtAccount.Text))
        {
            UIManager.ShowWarningMessage(Resx.AccountIsRequired);
            return false;
        }

        // With the list prompt on, the account name and ID are cleared before saving, so no
        // earlier selection is stored next to the prompt flag.
        if (this.chkPromptList.Active)
        {
            this.txtAccount.Text = this.txtAccountID.Text = string.Empty;
        }

        this.connection.Credentials.TeamPassHost = this.txtHost.Text;
        this.connection.Credentials.TeamPassApiKey = this.txtKey.Text;
        this.connection.Credentials.TeamPassUsePersonalCredential = this.chkUsePersonalCredentials.Active;
        this.connection.Credentials.TeamPassUsername = this.txtUsername.Text;
        this.connection.Credentials.TeamPassAccount = this.txtAccount.Text;
        this.connection.Credentials.TeamPassAccountID = this.txtAccountID.Text;
        this.connection.Credentials.TeamPassAlwaysPromptWithList = this.chkPromptList.Active;

        return true;
    }

    private void LoadSettings()
    {
        this.txtHost.Text = this.connection.Credentials.TeamPassHost;
        this.txtKey.Text = this.connection.Credentials.TeamPassApiKey;
        this.chkUsePersonalCredentials.Active = this.connection.Credentials.TeamPassUsePersonalCredential;
        this.txtUsername.Text = this.connection.Credentials.TeamPassUsername;
        // Null account values become empty strings. Host, key and username are assigned exactly as
        // stored.
        this.txtAccount.Text = this.connection.Credentials.TeamPassAccount ?? string.Empty;
        this.txtAccountID.Text = this.connection.Credentials.TeamPassAccountID ?? string.Empty;
        this.chkPromptList.Active = this.connection.Credentials.TeamPassAlwaysPromptWithList;
    }

    /// <summary>
    /// Only the browse button follows the list-prompt box; the account entries themselves keep
    /// their state.
    /// </summary>
    private void OnPromptWithListToggle(object sender, EventArgs args)
    {
        this.butBrowseAccount.Sensitive = !this.chkPromptList.Active;
    }

    /// <summary>
    /// Every widget in the sgAccountSettings size group is disabled while personal credentials are
    /// on and enabled otherwise.
    /// </summary>
    private void OnAccountSettingsToggle(object sender, EventArgs args)
    {
        this.sgAccountSettings.Widgets.ForEach(
            widget => { widget.Sensitive = !this.chkUsePersonalCredentials.Active; });
    }

    /// <summary>
    /// Passes the current, unsaved form values to the selection dialog. If the dialog is cancelled,
    /// the account fields stay unchanged.
    /// </summary>
    private void OnBrowseAccount(object sender, EventArgs args)
    {
        var result =
            UIService.ShowTeamPassCredentialsSelection(this.txtHost.Text, this.txtKey.Text, this.txtUsername.Text, this.chkUsePersonalCredentials.Active);

        if (result.Cancel)
        {
            return;
        }

        // The name and ID are always set together from the same result, so they stay paired.
        this.txtAccount.Text = result.AccountName;
        this.txtAccountID.Text = result.AccountID;
    }
}
