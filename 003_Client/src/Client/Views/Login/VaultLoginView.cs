/*
 * Modal prompt for a vault password, built from a GTK Builder definition. It shows the vault's
 * name and image, and exposes the entered password through Password once the dialog closes.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Login
{
    public class VaultLoginView : BaseModalDialog
    {
        // Widget declarations
        #pragma warning disable 0649, 0169
        
        [Builder.Object] private readonly Entry txtVault;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Image imgVault;
        private readonly PasswordVisibilityButton visibilityButton;

        #pragma warning restore 0649, 0169
        
        public VaultLoginView(string vaultName, IImage vaultImage) : this(vaultName, vaultImage, BuilderHelper.CreateBuilder("Views.Login.VaultLoginView"))
        {
        }

        VaultLoginView(string vaultName, IImage vaultImage, Builder builder) : base(builder.GetObject("VaultLogin").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            txtVault.Text = vaultName;
            // The vault image is converted to a Pixbuf for the GTK image widget.
            imgVault.Pixbuf = vaultImage.ToPixbuf();
            // Ties the builder's toggle button to the password entry so the password can be shown
            // or hidden.
            visibilityButton = new PasswordVisibilityButton(builder.GetObject("butTogglePasswordVisibility").Handle, txtPassword);
        }

        public string Password { get; private set; }
        
        void OnCancel(object sender, EventArgs args)
        {
            // Cancelling leaves an empty password rather than whatever was typed.
            Password = string.Empty;
            Respond(ResponseType.Cancel);
            Hide();
        }

        void OnOk(object sender, EventArgs args)
        {
            Password = txtPassword.Text;
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
