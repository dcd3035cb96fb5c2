/*
 * A GTK settings page that edits a connection's hub credentials: server, master key, vault, entry
 * and the always-prompt-with-list flag. LoadSettings copies the stored credentials into the
 * widgets during construction. The browse handlers connect to the hub and let the user pick a
 * vault and then an entry, keeping their IDs in private fields beside the displayed names. Save
 * validates the page and writes everything back to connection.Credentials. A vault must be picked
 * before an entry, because entry browsing parses the stored vault ID as a Guid, and picking a new
 * vault clears the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows.Select;
using Devolution.RemoteDesktopManager.Managers;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using DaldevelHubCredentialManager = Devolution.RemoteDesktopManager.Managers.DaldevelHubCredentialManager;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(DaldevelHubCredentialResolverConnectionTypeDescriptor))]
    public class DaldevelHubCredentialSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Column of the host combo model that holds the server URL string; OnRefresh puts the hub
        /// service object in the next column.
        /// </summary>
        const int COLUMN_HOST_STRING = 0;
        /// <summary>
        /// Security right key a vault must carry to be offered in OnBrowseVault.
        /// </summary>
        private const string USE_PASSWORD_PERMISSION = "!UsePwd";

        /// <summary>
        /// Fields marked with Builder.ObjectAttribute are assigned by builder.Autoconnect and are
        /// null until it runs.
        /// </summary>
        [Builder.ObjectAttribute]
        private readonly Button butBrowseEntry = null;

        [Builder.ObjectAttribute]
        private readonly Button butBrowseVault = null;

        [Builder.ObjectAttribute]
        private readonly CheckButton chkPromptList = null;

        [Builder.ObjectAttribute]
        private readonly ComboBox cbHost = null;

        [Builder.ObjectAttribute]
        private readonly Entry txtMasterKey = null;
        [Builder.ObjectAttribute]
        private readonly Entry txtVault = null;
        [Builder.ObjectAttribute]
        private readonly Entry txtEntry = null;

        /// <summary>
        /// Widgets in this group are disabled while the prompt-list checkbox is active; see
        /// OnAlwaysPromptListToggle.
        /// </summary>
        [Builder.ObjectAttribute]
        private readonly SizeGroup sgAlwaysPromptList = null;

        private readonly Connection connection;
        /// <summary>
        /// IDs of the chosen vault and entry, kept apart from the names shown in txtVault and
        /// txtEntry; Save writes both IDs and names.
        /// </summary>
        private string daldevelHubVaultId = null;
        private string daldevelHubEntryId = null;

        public DaldevelHubCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.DaldevelHubCredentialSettingsView"))
        {
        }

        /// <summary>
        /// Autoconnect must run before any widget field is used, and LoadSettings runs last so that
        /// the combo model and entries already exist.
        /// </summary>
        private DaldevelHubCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Ties a show/hide button to the master key entry so its text can be unmasked.
            PasswordVisibilityButton passwordVisibilityButton = new PasswordVisibilityButton(builder.GetObject("butHideMasterKey").Handle, ((GLib.Object)this.txtMasterKey).Handle);
            passwordVisibilityButton.Connection = this.connection;

            this.LoadSettings();
        }

        /// <summary>
        /// Returns false and leaves the credentials untouched when an entry is required but missing
        /// or when no host is selected. The entry check needs both the stored ID and the displayed
        /// name, so typing a name without browsing fails.
        /// </summary>
        public bool Save()
        {
            if (!this.chkPromptList.Active)
            {
                if (String.IsNullOrEmpty(this.daldevelHubEntryId) || String.IsNullOrEmpty(this.txtEntry.Text))
                {
                    UIManager.ShowMessage(MsgResources.TheEntryNameIsRequired);
                    return false;
                }
            }

            // With prompt-list on, the entry name and ID are blanked so only the vault is stored.
            if (this.chkPromptList.Active)
            {
                this.daldevelHubEntryId = string.Empty;
                this.txtEntry.Text = string.Empty;
                this.txtEntry.Text = string.Empty;
            }

            // Without an active host row the save fails silently, with no message.
            if (!this.cbHost.GetActiveIter(out var iter))
            {
                return false;
            }

            this.connection.Credentials.DaldevelHubServer = (string)this.cbHost.Model.GetValue(iter, COLUMN_HOST_STRING);
            this.connection.Credentials.DaldevelHubMasterKey = this.txtMasterKey.Text;
            // The credential ID is set to the edited connection's own ID.
            this.connection.Credentials.DaldevelHubCredentialID = this.connection.ID.ToString();

            this.connection.Credentials.DaldevelHubVaultName = this.txtVault.Text;
            this.connection.Credentials.DaldevelHubVaultID = this.daldevelHubVaultId;
            this.connection.Credentials.DaldevelHubEntryName = this.txtEntry.Text;
            this.connection.Credentials.DaldevelHubEntryID = this.daldevelHubEntryId;
            this.connection.Credentials.DaldevelHubAlwaysPromptWithList = this.chkPromptList.Active;

            return true;
        }

        /// <summary>
        /// Requires an active host row holding a string, then connects with the typed master key.
        /// Any exception is shown as an error and turned into false, so callers only need to stop
        /// on false.
        /// </summary>
        private bool InitializeClient()
        {
            if (!this.cbHost.GetActiveIter(out var iter) || !(this.cbHost.Model.GetValue(iter, COLUMN_HOST_STRING) is string host))
            {
                UIManager.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            try
            {
                if (!DaldevelHubCredentialManager.ConnectToHub(host, this.txtMasterKey.Text, this.connection.ID))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                UIManager.ShowErrorMessage(e.Message);

                return false;
            }

            return true;
        }

        private void LoadSettings()
        {
            // Adds the saved server as a combo row and selects it, so Save finds an active host
            // even if the list is never refreshed.
            var iter1 = ((Gtk.ListStore) this.cbHost.Model).AppendValues(this.connection.Credentials.DaldevelHubServer);

            this.cbHost.SetActiveIter(iter1);

            this.txtMasterKey.Text = this.connection.Credentials.DaldevelHubMasterKey;

            this.txtVault.Text = this.connection.Credentials.DaldevelHubVaultName;
            this.daldevelHubVaultId = this.connection.Credentials.DaldevelHubVaultID;
            this.txtVault.Text = this.txtVault.Text;

            this.txtEntry.Text = this.connection.Credentials.DaldevelHubEntryName;
            this.daldevelHubEntryId = this.connection.Credentials.DaldevelHubEntryID;
            this.txtEntry.Text = this.txtEntry.Text;

            this.chkPromptList.Active = this.connection.Credentials.DaldevelHubAlwaysPromptWithList;
        }

        #region Events

        /// <summary>
        /// Rebuilds the host list: the saved server first with no service object, then each hub URL
        /// except one equal to the saved server. For example, a saved server A and hub URLs A and B
        /// give the rows A (null) and B (service).
        /// </summary>
        private void OnRefresh(object sender, EventArgs args)
        {
            var hubServices = DaldevelHubCredentialManager.GetPasswordHubUrls(this.connection.ID);
            var model = (Gtk.ListStore)this.cbHost.Model;

            model.Clear();

            model.AppendValues(this.connection.Credentials.DaldevelHubServer, null);

            foreach (var hubService in hubServices)
            {
                if (hubService.Url == this.connection.Credentials.DaldevelHubServer)
                {
                    continue;
                }

                model.AppendValues(hubService.Url, hubService);
            }


            // An empty model leaves the combo with no active row.
            if (!model.GetIterFirst(out var iter))
            {
                return;
            }

            this.cbHost.SetActiveIter(iter);
        }

        /// <summary>
        /// Connects, lists only vaults carrying USE_PASSWORD_PERMISSION and shows a picker with the
        /// first vault preselected. If no vault qualifies, it returns without a message.
        /// </summary>
        private void OnBrowseVault(object sender, EventArgs args)
        {
            if (!this.InitializeClient())
            {
                return;
            }

            if (!this.cbHost.GetActiveIter(out var iter))
            {
                return;
            }

            var hubServer = (string) this.cbHost.Model.GetValue(iter, COLUMN_HOST_STRING);
            // The web API client registered for this connection supplies the Email that, with the
            // server, selects the hub instance below.
            var client = RDMOWebApiClientRegistry.Get(this.connection.ID);
            DaldevelHubCredentialManager.ConnectToHub(hubServer, this.txtMasterKey.Text, client);

            var vaults = DaldevelHubImporterManager.GetVaults(HubInstanceRegistry.Get(hubServer, client.Email))
                .Where(v => v.FolderSecurityRightKeys.Contains(USE_PASSWORD_PERMISSION)).ToArray();

            if (vaults.IsEmpty())
            {
                return;
            }

            // Vaults are mapped to RepositoryEntity so that the generic repository picker can show
            // them.
            List<RepositoryEntity> repositories = new List<RepositoryEntity>();
            foreach (var repository in vaults)
            {
                repositories.Add(new RepositoryEntity
                {
                    ID = repository.ID,
                    Name = repository.Name,
                    Description = repository.Description
                });
            }

            var window = new SelectRepositoryWindow(repositories.ToArray(), repositories[0]);
            if (window.Run() == (int) ResponseType.Ok)
            {
                this.txtVault.Text = window.Repository.Name;
                this.daldevelHubVaultId = window.Repository.ID.ToString();
                // The previous entry belongs to the old vault, so it is cleared when a new vault
                // is chosen.
                this.daldevelHubEntryId = string.Empty;
                this.txtEntry.Text = string.Empty;
            }

            // The window is destroyed whether the user pressed OK or cancelled.
            window.Destroy();
        }

        private void OnBrowseEntry(object sender, EventArgs args)
        {
            if (!this.InitializeClient())
            {
                return;
            }

            HubVault vault = null;

            if (!this.cbHost.GetActiveIter(out var iter))
            {
                return;
            }

            var hubServer = (string) this.cbHost.Model.GetValue(iter, COLUMN_HOST_STRING);
            var client = RDMOWebApiClientRegistry.Get(this.connection.ID);

            DaldevelHubCredentialManager.ConnectToHub(hubServer, this.txtMasterKey.Text, client);

            var hubInstance = HubInstanceRegistry.Get(hubServer, client.Email);

            // A vault ID that is empty or not a Guid, such as when no vault was ever picked, stops
            // the browse with an error.
            if (!Guid.TryParse(this.daldevelHubVaultId, out var vaultId))
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToFindRepositoryPleaseVerifyYourSettings);
                return;
            }

            vault = DaldevelHubCredentialManager.GetVault(hubInstance, vaultId);

            // The entry picker loads the vault's entries itself during construction.
            var window = new SelectDaldevelHubEntryWindow(hubInstance, vault);

            if (window.Run() == (int) ResponseType.Ok)
            {
                this.daldevelHubEntryId = window.SelectedEntry.ID.ToString();
                this.txtEntry.Text = this.txtEntry.Text = window.SelectedEntry.Name;
            }

            window.Destroy();
        }

        /// <summary>
        /// Checking the box makes every widget in sgAlwaysPromptList insensitive, and unchecking it
        /// enables them again.
        /// </summary>
        private void OnAlwaysPromptListToggle(object sender, EventArgs args)
        {
            this.sgAlwaysPromptList.Widgets.ForEach((widget) =>
            {
                widget.Sensitive = !this.chkPromptList.Active;
            });
        }

        #endregion
    }
}
