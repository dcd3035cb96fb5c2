/*
 * Modal dialog that asks whether an export should include credentials and whether to protect it
 * with a master key. Callers read IncludeCredentials and MasterKey after it closes. The master key
 * text only counts while its check box is active, and the widgets in sgMasterKey are enabled or
 * disabled to follow that check box.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Windows;
using Daldevel.Utils;
using Client.Views;

namespace Client.Windows
{
    public class SelectExportModeWindow : BaseModalDialog
    {
        [Builder.Object] private readonly CheckButton chkIncludeCredentials;
        [Builder.Object] private readonly CheckButton chkUseMasterKey;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly SizeGroup sgMasterKey;

        public SelectExportModeWindow() : this(BuilderHelper.CreateBuilder("Windows.SelectExportModeWindow"))
        {
            
        }

        private SelectExportModeWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The button object is not kept; it is created only for its wiring to the master key
            // entry.
            new PasswordVisibilityButton(builder.GetRawObject("butVisibility"), txtMasterKey);
        }

        public string MasterKey
        {
            get
            {
                // Text typed earlier is ignored once the check box is cleared, so callers then get
                // an empty string.
                if (this.chkUseMasterKey.Active)
                {
                    return txtMasterKey.Text;
                }

                return String.Empty;
            }
        }

        public bool IncludeCredentials => this.chkIncludeCredentials.Active;

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);

            // A null or empty result from the generator leaves the current key untouched.
            if (!String.IsNullOrEmpty(password))
            {
                this.txtMasterKey.Text = password;
            }
        }
        
        private void OnUseMasterKeyToggle(object sender, EventArgs args)
        {
            // Every widget in the size group takes the check box state, so the key entry and its
            // helpers are usable only while a master key is wanted.
            this.sgMasterKey.Widgets.ForEach((widget) =>
            {
                widget.Sensitive = chkUseMasterKey.Active;
            });
        }
    }
}
