/*
 * Modal dialog asking for a username and password, with an optional title and logo replacing the
 * builder defaults. OK copies both entries into Username and Password and Cancel sets both to
 * empty strings. Either button responds and then hides the dialog without destroying it, so the
 * caller reads the results once the dialog returns.
 */
using System;
using Client.Controls;
using Client.Views.Controls;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Client.Helpers;

namespace Client.Views.Login
{
    public class LoginUsernamePasswordView : BaseModalDialog
    {
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        private readonly PasswordVisibilityButton visibilityButton;

        public LoginUsernamePasswordView(string title, IImage icon) : this(title, icon, BuilderHelper.CreateBuilder("Views.Login.LoginUsernamePasswordView"))
        {
        }

        private LoginUsernamePasswordView(string title, IImage icon, Builder builder) : base(builder.GetObject("LoginUsernamePasswordWindow").Handle)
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

        public string Username { get; private set; }

        private void OnCancel(object sender, EventArgs args)
        {
            // After Cancel both values are empty strings rather than null.
            Password = string.Empty;
            Username = string.Empty;
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Values are taken as typed, with no trimming or validation.
            Password = txtPassword.Text;
            Username = txtUsername.Text;
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
