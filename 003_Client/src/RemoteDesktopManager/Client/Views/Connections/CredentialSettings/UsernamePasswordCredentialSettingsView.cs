/*
 * Edits a plain username, domain, password and mnemonic password credential on a notebook page.
 * The constructor binds the widgets, attaches a visibility toggle to the password entry, sets the
 * generator button image, and wraps the strength display before loading the stored values. The
 * always-ask checkbox disables the password controls through OnAlwaysAskPassword. LoadSettings
 * also calls that handler so the initial state matches the loaded flag. Save performs no
 * validation and always returns true after copying the five values to the credentials.
 */
namespace Client.Views.Connections.CredentialSettings;

using System;

using Gdk;
using Gtk;

using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

using Image = Gtk.Image;
using Widget = Gtk.Widget;

[EditorForTypeDescriptorAttribute(typeof(DefaultCredentialResolverConnectionTypeDescriptor))]
public class UsernamePasswordCredentialSettingsView : Notebook, ISettingPage
{
#pragma warning disable 649
    [Builder.ObjectAttribute] private readonly Button butHidePassword;
    [Builder.ObjectAttribute] private readonly Button butPasswordGenerator;
    [Builder.ObjectAttribute] private readonly CheckButton chkAlwaysAskPassword;
    [Builder.ObjectAttribute] private readonly Entry txtDomain;
    [Builder.ObjectAttribute] private readonly Entry txtUsername;
    [Builder.ObjectAttribute] private readonly Entry txtPassword;
    [Builder.ObjectAttribute] private readonly Entry txtMnemonicPassword;
    [Builder.ObjectAttribute] private readonly Image imgBtnPasswordGen;
#pragma warning restore 649

    private readonly PasswordStrengthEntry passwordStrength;

    private readonly Connection credentialsConnection;

    public UsernamePasswordCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.UsernamePasswordCredentialSettingsView")) { }

    private UsernamePasswordCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
    {
        builder.Autoconnect(this);
        this.Translate();
        this.credentialsConnection = credentialsConnection;

        // Unlike the other credential pages, the visibility button is built from the builder
        // object's Handle, which is the same widget autoconnected to butHidePassword.
        PasswordVisibilityButton visibilityButton = new (builder.GetObject("butHidePassword").Handle, new [] { this.txtPassword });
        visibilityButton.Connection = this.credentialsConnection;

        this.imgBtnPasswordGen.Pixbuf = (Pixbuf)ImageResources.RibbonPasswordGeneratorSmall;

        // The strength display wraps the builder's "txtPasswordStrength" widget and is updated
        // only by OnPasswordChanged.
        this.passwordStrength = new (builder.GetObject("txtPasswordStrength").Handle);

        this.LoadSettings(credentialsConnection);
    }

    public bool Save()
    {
        this.credentialsConnection.Credentials.UserName = this.txtUsername.Text;
        this.credentialsConnection.Credentials.Domain = this.txtDomain.Text;
        this.credentialsConnection.Credentials.Password = this.txtPassword.Text;
        this.credentialsConnection.Credentials.MnemonicPassword = this.txtMnemonicPassword.Text;
        this.credentialsConnection.Credentials.PromptForPassword = this.chkAlwaysAskPassword.Active;
        // Save never fails, so empty fields are stored as empty values.
        return true;
    }

    private void LoadSettings(Connection connection)
    {
        this.txtUsername.Text = connection.Credentials.UserName;
        this.txtDomain.Text = connection.Credentials.Domain;
        this.txtPassword.Text = connection.Credentials.Password;
        this.txtMnemonicPassword.Text = connection.Credentials.MnemonicPassword;
        this.chkAlwaysAskPassword.Active = connection.Credentials.PromptForPassword;

        // Calling the handler directly applies the sensitivity for the loaded checkbox value
        // without waiting for a toggle signal.
        this.OnAlwaysAskPassword(this, EventArgs.Empty);
    }

    private void ShowPasswordGenerator(object sender, EventArgs args)
    {
        var password = UIManager.ShowPasswordGenerator(checkForProfile: true);
        // A null or empty result from the generator leaves the current password in place.
        // Otherwise the generated text replaces it, which also updates the strength display
        // through the change handler.
        this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
    }

    /// <summary>
    /// While the password is asked at use time, the password entry, its visibility button and the
    /// generator button are all disabled. The mnemonic entry is not affected.
    /// </summary>
    private void OnAlwaysAskPassword(object sender, EventArgs args)
    {
        this.butHidePassword.Sensitive = !this.chkAlwaysAskPassword.Active;
        this.butPasswordGenerator.Sensitive = !this.chkAlwaysAskPassword.Active;
        this.txtPassword.Sensitive = !this.chkAlwaysAskPassword.Active;
    }

    private void OnPasswordChanged(object sender, EventArgs args)
    {
        // Rescores the strength on every change, including assignments made by LoadSettings and
        // the generator.
        this.passwordStrength.SetPasswordStrength(this.txtPassword.Text);
    }
}
