/*
 * Edits the AIM part of a connection's credentials through a builder-made notebook page. The
 * constructor loads the layout from a builder resource, wires fields and handlers, translates the
 * labels, and then copies the stored folder, object, safe name, URL and use-my-account flag into
 * the widgets. Save writes the same five values back without validation and always returns true.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Remotedesktopmanager;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Marks this view as the settings editor for the type descriptor named in the attribute.
    /// </summary>
    [EditorForTypeDescriptor(typeof(CyberArkAimCredentialResolverConnectionTypeDescriptor))]
    public class CyberArkAimCredentialSettingsView : Notebook, ISettingPage
    {
        /* UI BUILDER VARIABLES */

        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly Entry txtWebServiceURL;
        [Builder.Object] private readonly Entry txtSafeName;
        [Builder.Object] private readonly Entry txtFolder;
        [Builder.Object] private readonly Entry txtObject;

        /* CLASS MEMBERS */

        private readonly Daldevel.RemoteDesktopManager.Business.Connection credentialsConnection;

        /* CONSTRUCTORS */

        #region Constructors

        public CyberArkAimCredentialSettingsView(Daldevel.RemoteDesktopManager.Business.Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.CyberArkAimCredentialSettingsView")) { }

        private CyberArkAimCredentialSettingsView(Daldevel.RemoteDesktopManager.Business.Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect has to run first because it fills the Builder.Object fields, and
            // LoadSettings at the end of the constructor reads and writes those widgets.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // The connection must be stored before LoadSettings runs, since LoadSettings reads
            // every value from it.
            this.credentialsConnection = credentialsConnection;

            LoadSettings();
        }

        #endregion

        /* PUBLIC METHODS */

        #region Public Methods

        public bool Save()
        {
            // Entry text is copied verbatim, so a blank entry is stored as an empty string. The
            // caller's connection object is changed in place.
            credentialsConnection.Credentials.CyberArkAimFolder = this.txtFolder.Text;
            credentialsConnection.Credentials.CyberArkAimObject = this.txtObject.Text;
            credentialsConnection.Credentials.CyberArkAimSafeName = this.txtSafeName.Text;
            credentialsConnection.Credentials.CyberArkAimUrl = this.txtWebServiceURL.Text;
            credentialsConnection.Credentials.CyberArkAimUseMyAccountSettings = this.chkUseMyAccount.Active;

            return true;
        }

        

        #endregion

        /* PRIVATE METHODS */

        #region Private Methods

        private void LoadSettings()
        {
            this.txtFolder.Text = credentialsConnection.Credentials.CyberArkAimFolder;
            this.txtObject.Text = credentialsConnection.Credentials.CyberArkAimObject;
            this.txtSafeName.Text = credentialsConnection.Credentials.CyberArkAimSafeName;
            this.txtWebServiceURL.Text = credentialsConnection.Credentials.CyberArkAimUrl;
            this.chkUseMyAccount.Active = credentialsConnection.Credentials.CyberArkAimUseMyAccountSettings;
        }

        #endregion

        /// <summary>
        /// The handler body is empty, so toggling the checkbox leaves every entry editable in this
        /// view.
        /// </summary>
        private void OnUseMyCredentials(object sender, EventArgs args)
        {
        }
    }
}
