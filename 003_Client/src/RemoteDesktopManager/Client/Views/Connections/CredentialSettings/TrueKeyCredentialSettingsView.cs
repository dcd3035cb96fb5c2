/*
 * Edits TrueKey credentials: email, password, chosen account and list-prompt option. The
 * constructor binds the widgets, attaches a visibility toggle to the password entry, and loads the
 * stored values. OnBrowseAccount needs an email and password. It writes both to the connection's
 * credentials, then lets the user pick an account, whose title and ID fill the account entries.
 * Save requires the email and password, and requires an account unless the list prompt is on. It
 * then stores all five values.
 */
namespace Client.Views.Connections.CredentialSettings;

using System;

using Gtk;

using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

using Resx = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using Widget = Gtk.Widget;

[EditorForTypeDescriptorAttribute(typeof(TrueKeyCredentialResolverConnectionTypeDescriptor))]
public class TrueKeyCredentialSettingsView : Grid, ISettingPage
{
#pragma warning disable 649
    [Builder.ObjectAttribute] private readonly Entry txtEmail;
    [Builder.ObjectAttribute] private readonly Entry txtPassword;
    [Builder.ObjectAttribute] private readonly Entry txtAccount;
    [Builder.ObjectAttribute] private readonly Entry txtAccountID;
    [Builder.ObjectAttribute] private readonly CheckButton chkPromptList;
    [Builder.ObjectAttribute] private readonly SizeGroup sgAccount;
#pragma warning restore 649

    private readonly Connection connection;

    public TrueKeyCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.TrueKeyCredentialSettingsView")) { }

    private TrueKeyCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
    {
        builder.Autoconnect(this);
        this.Translate();
        this.connection = connection;

        // The visibility button wraps the raw "butPasswordVisibility" object and controls only
        // txtPassword.
        PasswordVisibilityButton visibilityButton = new (builder.GetRawObject("butPasswordVisibility"), new [] { this.txtPassword });
        visibilityButton.Connection = this.connection;

        this.LoadSettings();
    }

    public bool Save()
    {
        // Email and password are checked together and share one error message.
        if (string.IsNullOrEmpty(this.txtEmail.Text) || string.IsNullOrEmpty(this.txtPassword.Text))
        {
            UIService.ShowErrorMessage(Resx.TheEmailAndPasswordAreRequired);
            return false;
        }

        if (!this.chkPromptList.Active && string.IsNullOrEmpty(this.txtAccount.Text))
        {
            UIService.ShowErrorMessage(Resx.ATrueKeyAccountMustBeSelected);
            return false;
        }

        // When the list is prompted at use time, the account title and ID are stored empty.
        if (this.chkPromptList.Active)
        {
            this.txtAccount.Text = this.txtAccountID.Text = string.Empty;
        }

        this.connection.Credentials.TrueKeyEmail = this.txtEmail.Text;
        this.connection.Credentials.TrueKeyPassword = this.txtPassword.Text;
        this.connection.Credentials.TrueKeyAccountTitle = this.txtAccount.Text;
        this.connection.Credentials.TrueKeyAccountID = this.txtAccountID.Text;
        this.connection.Credentials.TrueKeyAlwaysPromptWithList = this.chkPromptList.Active;

        return true;
    }

    private void LoadSettings()
    {
        this.txtEmail.Text = this.connection.Credentials.TrueKeyEmail;
        this.txtPassword.Text = this.connection.Credentials.TrueKeyPassword;
        // Account values are assigned as stored, with no replacement for null.
        this.txtAccount.Text = this.connection.Credentials.TrueKeyAccountTitle;
        this.txtAccountID.Text = this.connection.Credentials.TrueKeyAccountID;
        this.chkPromptList.Active = this.connection.Credentials.TrueKeyAlwaysPromptWithList;
    }

    /// <summary>
    /// Every widget in sgAccount is disabled while the list prompt is on.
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
        // The dialog is not opened without both login values, because it reads them from the
        // credentials object.
        if (string.IsNullOrEmpty(this.txtEmail.Text) || string.IsNullOrEmpty(this.txtPassword.Text))
        {
            UIService.ShowErrorMessage(Resx.TheEmailAndPasswordAreRequired);
            return;
        }

        // These two values are written to the connection before the dialog opens, so they stay
        // there even if the user cancels or later leaves without saving.
        this.connection.Credentials.TrueKeyEmail = this.txtEmail.Text;
        this.connection.Credentials.TrueKeyPassword = this.txtPassword.Text;
        
        var result = UIService.ShowSelectTrueKeyEntry(this.connection.Credentials);

        if (result.Canceled)
        {
            return;
        }

        // A confirmed dialog with no selection leaves the entries as they were.
        if (result.SelectedAccount == null)
        {
            return;
        }
        
        this.txtAccount.Text = result.SelectedAccount.Name;
        // The ID is turned into text for the entry; Save stores it back as that text.
        this.txtAccountID.Text = result.SelectedAccount.Id.ToString();
    }
}
