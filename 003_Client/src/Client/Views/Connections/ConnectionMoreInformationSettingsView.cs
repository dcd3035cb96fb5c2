/*
 * Edits a connection's description, tags, alternate hosts, expiration, and document export and
 * password settings on a GTK notebook. The constructor loads the widgets from a builder resource
 * and wires the signal handlers. LoadSettings then copies the connection's values into the widgets
 * and drops tabs that do not apply to its type. Save writes the widget state back into the same
 * Connection object. The toggle handlers keep the visible description editor, the hosts grid and
 * the calendar in step with the radio and check buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionMoreInformationSettingsView : Notebook, ISettingPage
    {
        /// <summary>
        /// These fields are filled by builder.Autoconnect in the private constructor; they stay
        /// null until that call runs.
        /// </summary>
        [Builder.Object] private readonly Stack stack;
        [Builder.Object] private readonly RadioButton radText;
        [Builder.Object] private readonly RadioButton radRtf;
        [Builder.Object] private readonly RadioButton radUrl;
        [Builder.Object] private readonly TextView txtText;
        [Builder.Object] private readonly TextView txtRtf;
        [Builder.Object] private readonly Entry txtUrl;
        [Builder.Object] private readonly TextView txtTags;
        [Builder.Object] private readonly RadioButton radNone;
        [Builder.Object] private readonly RadioButton radPromptForSelection;
        [Builder.Object] private readonly RadioButton radAutoDetectPing;
        [Builder.Object] private readonly RadioButton radAutoDetectPortScan;
        [Builder.Object] private readonly RadioButton radManual;
        [Builder.Object] private readonly Grid gridHosts;
        [Builder.Object] private readonly CheckButton chkOpenVpnBefore;
        [Builder.Object] private readonly TextView txtHosts;
        [Builder.Object] private readonly CheckButton chkExpire;
        [Builder.Object] private readonly Calendar calExpire;
        [Builder.Object] private readonly CheckButton chkAllowExport;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly SizeGroup sgDocument;

        private readonly Connection connection;

        public ConnectionMoreInformationSettingsView( Connection connection ) : this( connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionMoreInformationSettingsView"))
        {
        }

        /// <summary>
        /// The base Notebook wraps the native handle of the builder's "MainWidget", so this object
        /// is the notebook defined in the builder file.
        /// </summary>
        private ConnectionMoreInformationSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // This must run before any field access below, because it also connects signal
            // handlers such as OnAddTags and OnDescriptionToggle.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.connection = connection;

            var passwordVisibilityButton = new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPassword);
            passwordVisibilityButton.Connection = this.connection;

            // This runs last because it reads this.connection and writes into the widgets bound
            // above.
            LoadSettings();
        }

        public bool Save()
        {
            // If no description radio is active, DescriptionMode keeps its previous value.
            if (radText.Active)
            {
                connection.DescriptionMode = DescriptionMode.Text;
            }
            else if (radRtf.Active)
            {
                connection.DescriptionMode = DescriptionMode.Rtf;
            }
            else if (radUrl.Active)
            {
                connection.DescriptionMode = DescriptionMode.Url;
            }

            // All three description texts are stored whatever the mode, so text entered under
            // another mode is kept.
            connection.Description = txtText.Buffer.Text;
            connection.DescriptionRtf = txtRtf.Buffer.Text;
            connection.DescriptionUrl = txtUrl.Text;
            connection.MetaInformation.Keywords = txtTags.Buffer.Text;

            connection.AlternalteHostVPNBefore = chkOpenVpnBefore.Active;

            // If none of the five radios is active, AlternateHostMode is left unchanged.
            if (radManual.Active)
            {
                connection.AlternateHostMode = AlternateHostMode.Manual;
            }
            else if (radNone.Active)
            {
                connection.AlternateHostMode = AlternateHostMode.None;
            }
            else if (radAutoDetectPing.Active)
            {
                connection.AlternateHostMode = AlternateHostMode.AutoDetectPing;
            }
            else if (radPromptForSelection.Active)
            {
                connection.AlternateHostMode = AlternateHostMode.PromptForActive;
            }
            else if (radAutoDetectPortScan.Active)
            {
                connection.AlternateHostMode = AlternateHostMode.AutoDetectPortScan;
            }

            // With None selected, the host list is cleared in the widget first, so AlternateHosts
            // is saved as an empty string.
            if (this.radNone.Active)
            {
                this.txtHosts.Buffer.Text = string.Empty;
            }

            connection.AlternateHosts = txtHosts.Buffer.Text;

            // An unchecked box stores null, which removes any expiration; otherwise the calendar's
            // date is stored.
            connection.MetaInformation.Expiration = chkExpire.Active ? (DateTime?)calExpire.Date : null;

            // These are written for every connection type, but LoadSettings only fills these
            // widgets from the connection for Document connections.
            connection.Document.AllowExport = chkAllowExport.Active;
            connection.Document.Password = txtPassword.Text;

            // No validation is done, so Save always reports success.
            return true;
        }

        private void LoadSettings()
        {
            // Pages are removed by index, and index 3 goes before 2 so that both indexes still
            // point at the original pages. Removing 2 first would shift the old fourth page down
            // to index 2.
            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                case ConnectionType.DataExplorer:
                case ConnectionType.CloudConsole:
                    this.RemovePage(3);
                    this.RemovePage(2);
                    break;
                case ConnectionType.CredentialEntry:
                case ConnectionType.Document:
                    RemovePage(2);
                    break;
            }

            switch (connection.DescriptionMode) 
            {
                case DescriptionMode.Rtf:
                    this.radRtf.Active = true;
                    break;
                case DescriptionMode.Url:
                    radUrl.Active = true;
                    break;
                // Text and any other mode fall back to the plain-text editor.
                default:
                    radText.Active = true;
                    break;
            }

            txtText.Buffer.Text = connection.Description;
            txtRtf.Buffer.Text = connection.DescriptionRtf;
            txtUrl.Text = connection.DescriptionUrl;
            txtTags.Buffer.Text = connection.MetaInformation.Keywords;

            // There is no default branch, so an unlisted mode leaves whichever radio the builder
            // file starts active.
            switch (connection.AlternateHostMode)
            {
                case AlternateHostMode.None:
                    radNone.Active = true;
                    break;
                case AlternateHostMode.AutoDetectPing:
                    radAutoDetectPing.Active = true;
                    break;
                case AlternateHostMode.PromptForActive:
                    radPromptForSelection.Active = true;
                    break;
                case AlternateHostMode.Manual:
                    radManual.Active = true;
                    break;
                case AlternateHostMode.AutoDetectPortScan:
                    radAutoDetectPortScan.Active = true;
                    break;
            }

            chkOpenVpnBefore.Active = connection.AlternalteHostVPNBefore;

            // The stored hosts pass through ReplaceXmlLine before display, while Save writes the
            // buffer back as it stands.
            txtHosts.Buffer.Text = connection.AlternateHosts.ReplaceXmlLine();

            chkExpire.Active = connection.MetaInformation.Expiration.HasValue;
            // With no expiration, the calendar starts at today, so ticking the box proposes
            // today's date.
            calExpire.Date = connection.MetaInformation.Expiration.HasValue ? connection.MetaInformation.Expiration.Value : DateTime.Today;

            // Only Document connections get the sgDocument widgets made sensitive and filled from
            // the connection. For other types these widgets keep their builder state.
            if (connection.ConnectionType == ConnectionType.Document)
            {
                sgDocument.Widgets.ForEach(widget => widget.Sensitive = true);
                chkAllowExport.Active = connection.Document.AllowExport;
                txtPassword.Text = connection.Document.Password;
            }
        }

        /// <summary>
        /// The keyword window is seeded with the current tags. On OK the tag text is rebuilt from
        /// the selection, with tags that contain a space wrapped in double quotes. For example, the
        /// selection "web" and "prod server" becomes: web "prod server".
        /// </summary>
        private void OnAddTags(object sender, EventArgs args)
        {
            var window = new AddKeywordWindow(txtTags.Buffer.Text, false);
            try
            {
                // Any response other than OK leaves the tags untouched; the finally block still
                // destroys the window.
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return;
                }

                var newTags = string.Empty;

                foreach (var tag in window.SelectedKeywords)
                {
                    if (tag.Contains(" "))
                    {
                        newTags += string.Format("{0}{1}{0}", '"', tag) + " ";
                    }
                    else
                    {
                        newTags += tag + " ";
                    }
                }

                // TrimEnd drops the single trailing space left by the loop; an empty selection
                // gives an empty string.
                txtTags.Buffer.Text = newTags.TrimEnd();
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The chosen host is appended to the existing list with a trailing newline, so each pick
        /// lands on its own line.
        /// </summary>
        private void OnSelectHosts( object sender, EventArgs args)
        {
            var host = UIManager.SelectHost(null);

            // A cancelled or empty selection leaves the list unchanged.
            if (string.IsNullOrEmpty(host))
            {
                return;
            }

            this.txtHosts.Buffer.Text = this.txtHosts.Buffer.Text + host + Environment.NewLine;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true, null);

            // An empty result keeps the current password rather than clearing it.
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            txtPassword.Text = password;
        }

        /// <summary>
        /// The names "text", "rtf" and "url" must match the stack children defined in the builder
        /// file.
        /// </summary>
        private void OnDescriptionToggle(object sender, EventArgs args)
        {
            if (radText.Active)
            {
                stack.SetVisibleChildFull("text", StackTransitionType.None);
            }
            else if (radRtf.Active)
            {
                stack.SetVisibleChildFull("rtf", StackTransitionType.None);
            }
            else if (radUrl.Active)
            {
                stack.SetVisibleChildFull("url", StackTransitionType.None);
            }
        }

        private void OnAlternateHostsModeToggle(object sender, EventArgs args)
        {
            // The hosts grid is disabled only for None, matching Save, which clears the hosts in
            // that mode.
            gridHosts.Sensitive = !radNone.Active;
        }

        private void OnExpireToggle(object sender, EventArgs args)
        {
            // The calendar can be edited only while expiration is enabled, and Save ignores its
            // date otherwise.
            calExpire.Sensitive = chkExpire.Active;
        }
    }
}
