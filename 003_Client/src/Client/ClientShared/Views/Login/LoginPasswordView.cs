/*
 * Modal dialog asking for a single password, with an optional title and logo replacing the builder
 * defaults. OK copies the entry text into Password and Cancel sets it to an empty string. Both
 * respond and then hide rather than destroy, so the caller can still read Password after the
 * dialog returns.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Login
{
    public class LoginPasswordView : BaseModalDialog
    {
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Entry txtPassword;
        private readonly PasswordVisibilityButton visibilityButton;

        public LoginPasswordView(string title, IImage icon) : this(title, icon, BuilderHelper.CreateBuilder("Views.Login.LoginPasswordView"))
        {
        }

        private LoginPasswordView(string title, IImage icon, Builder builder) : base(builder.GetObject("LoginPasswordWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // A null or empty title keeps the text from the builder file.
            if (!String.IsNullOrEmpty(title))
            {
                lblTitle.Text = title;
            }

            if (icon != null)
            {
                imgLogo.Pixbuf = icon.ToPixbuf();
            }

            visibilityButton = new PasswordVisibilityButton(builder.GetObject("butTogglePasswordVisibility").Handle, txtPassword);
        }

        public string Password { get; private set; }

        private void OnCancel(object sender, EventArgs args)
        {
            // After Cancel, Password is empty rather than null.
            Password = string.Empty;
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            Password = txtPassword.Text;
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
