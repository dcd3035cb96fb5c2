/*
 * A GTK settings page that edits the one-time-password parameters stored on a connection's
 * Credentials. The constructor builds the page from a builder definition, binds the widget fields,
 * attaches a visibility toggle to the key entry and then fills the controls through LoadSettings.
 * Save checks the key first and then writes every control back into the same Credentials object.
 * When the key is empty or not Base32, Save returns false and changes nothing, so the caller can
 * keep the page open.
 */
using System;
using Client.Extensions;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Core;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(OTPCredentialResolverConnectionTypeDescriptor))]
    public class OTPCredentialSettingsView : Notebook, ISettingPage
    {
        [Builder.Object] private readonly ComboBox cbCodeSize = null;
        [Builder.Object] private readonly ComboBox cbHashAlgorithm = null;
        [Builder.Object] private readonly Entry txtKey = null;
        [Builder.Object] private readonly Entry txtQRCodeAccount = null;
        [Builder.Object] private readonly Entry txtQRCodeApplication = null;
        [Builder.Object] private readonly SpinButton sbTimeStep = null;

        private readonly Connection credentialsConnection = null;

        public OTPCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.OTPCredentialSettingsView"))
        {
        }

        /// <summary>
        /// The builder is a parameter so that its MainWidget handle can reach the base constructor.
        /// Autoconnect must run before LoadSettings, because the widget fields stay null until it
        /// binds them.
        /// </summary>
        private OTPCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            this.credentialsConnection = credentialsConnection;

            // The button is not kept in a field. It gets the Connection so it can act on the same
            // credentials as the page.
            var btnHidePassword = new PasswordVisibilityButton(builder.GetObject("butHidePassword").Handle, txtKey) {Connection = this.credentialsConnection};

            this.LoadSettings(credentialsConnection);
        }

        public bool Save()
        {
            // Both checks come before any assignment, so a rejected key leaves every credential
            // value as it was.
            if (string.IsNullOrEmpty(txtKey.Text))
            {
                UIManager.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.KeyIsRequired);
                return false;
            }
            
            if (!OtpHelper.ValidateBase32(txtKey.Text))
            {
                UIManager.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.KeyMustBeInBase32);
                return false;
            }

            // Column 1 of the combo model holds the enum value. With no active row, the stored
            // code size is left unchanged, and the hash algorithm below works the same way.
            if (cbCodeSize.GetActiveIter(out var iter))
            {
                credentialsConnection.Credentials.OTPCodeSize = (Daldevel.RemoteDesktopManager.OTPCodeSize)cbCodeSize.Model.GetValue(iter, 1);
            }

            if (cbHashAlgorithm.GetActiveIter(out iter))
            {
                credentialsConnection.Credentials.OTPHashAlgorithm = (Daldevel.RemoteDesktopManager.OTPHashAlgorithm)cbHashAlgorithm.Model.GetValue(iter, 1);
            }

            credentialsConnection.Credentials.OTPKey = txtKey.Text;
            // ValueAsInt gives the spin button's value as an integer.
            credentialsConnection.Credentials.OTPTimeStep = sbTimeStep.ValueAsInt;
            credentialsConnection.Credentials.OTPQRCodeAccountName = txtQRCodeAccount.Text;
            credentialsConnection.Credentials.OTPQRCodeApplicationName = txtQRCodeApplication.Text;

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            // Each combo is filled from the enum, with a predicate that matches the stored value,
            // so that entry becomes the initial choice.
            cbCodeSize.PopulateLocalized<Daldevel.RemoteDesktopManager.OTPCodeSize>((value) => value == connection.Credentials.OTPCodeSize);
            cbHashAlgorithm.PopulateLocalized<Daldevel.RemoteDesktopManager.OTPHashAlgorithm>((value) => value == connection.Credentials.OTPHashAlgorithm);

            txtKey.Text = connection.Credentials.OTPKey;
            sbTimeStep.Value = connection.Credentials.OTPTimeStep;
            // This reads the field rather than the parameter, but the constructor sets the field
            // to the same connection before calling LoadSettings.
            txtQRCodeAccount.Text = credentialsConnection.Credentials.OTPQRCodeAccountName;
            txtQRCodeApplication.Text = credentialsConnection.Credentials.OTPQRCodeApplicationName;
        }

        /// <summary>
        /// This puts a generated value into the key entry. An empty result, as from a cancelled
        /// generator, keeps the current text.
        /// </summary>
        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var result = UIManager.ShowPasswordGenerator(true);
            txtKey.Text = !string.IsNullOrEmpty(result) ? result : txtKey.Text;
        }
    }
}
