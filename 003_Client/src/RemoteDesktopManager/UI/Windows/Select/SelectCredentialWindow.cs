using System;
using System.Linq;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Client.Helpers;
using Client.Views.Controls;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Client.Windows.Select
{
    /// <summary>
    /// Modal dialog to pick a credential from the shared list or the private vault, or to type a
    /// custom one.
    /// </summary>
    public class SelectCredentialWindow : BaseModalDialog
    {
        /// <summary>
        /// These values are compared with the notebook's PageNum, so they must follow the tab
        /// order.
        /// </summary>
        private const int PAGE_CREDENTIALS  = 0;
        private const int PAGE_PRIVATEVAULT = 1;
        private const int PAGE_CUSTOM       = 2;

        #region UI (Gtk.Builder.ObjectAttribute)
        [Gtk.Builder.ObjectAttribute]
        private readonly Button butOk = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Entry txtDomain = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Entry txtPassword = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly SearchEntry txtSearch = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly SearchEntry txtSearchPrivateVault = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Entry txtUsername = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Box boxCredentials = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Box boxPrivateVault = null;

        private readonly Connection[] credentials;

        private readonly Connection[] privateVaultCredentials;

        private readonly ConnectionTreeView treeVault;
        private readonly ConnectionTreeView treePrivateVault;
        #endregion

        public SelectCredentialWindow(Connection[] credentials, string groupName, bool hideUseMyPersonalCredentials, bool hideUseSessionCredentials = true, bool hideUseDefaultCredentials = true) : this(credentials, groupName, BuilderHelper.CreateBuilder("Windows.Select.SelectCredentialWindow")) { }
        private SelectCredentialWindow(Connection[] credentials, string groupName, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.credentials = credentials;

            txtSearch.PlaceholderText = UIResources.lblSearch;
            txtSearchPrivateVault.PlaceholderText = UIResources.lblSearch;

            treeVault = new ConnectionTreeView(builder.GetObject("treeVault").Handle);
            treePrivateVault = new ConnectionTreeView(builder.GetObject("treePrivateVault").Handle);
            treeVault.UseOptionFilter = false;

            treePrivateVault.ViewMode = ConnectionViewMode.ConnectionWithCredentialsAndCredentialDataEntries;

            treeVault.OnDoubleClick += OnDoubleClick;
            treeVault.OnSelectionChange += OnSelectionChange;

            treePrivateVault.OnDoubleClick += OnDoubleClick;
            treePrivateVault.OnSelectionChange += OnSelectionChange;

            // With the private vault as current data source, shared credentials show only if the
            // data source allows a credential repository there.
            if (PrivateConnectionManager.IsCurrent)
            {
                HideSharedCredentials = !ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault;
            }

            // Reads the visibility of boxPrivateVault, so it depends on the state the builder file
            // gives that box.
            if (!HidePrivateVault)
            {
                // Case-insensitive match of the entry's group against groupName. A null groupName
                // becomes empty and matches every entry.
                privateVaultCredentials = PrivateConnectionManager.CredentialsAndCredentialDataEntries.Where(c => c.Group.ToLowerInvariant().Contains(groupName.NullToEmpty().ToLowerInvariant())).ToArray();

                // When no entry matches the group, all private vault credentials are offered
                // instead.
                if (privateVaultCredentials.Length < 1)
                    privateVaultCredentials = PrivateConnectionManager.CredentialsAndCredentialDataEntries;

                RefreshPrivateConnections();
            }

            RefreshConnections();

            new PasswordVisibilityButton(builder.GetObject("butShowPassword").Handle, txtPassword);
        }

        public bool HidePrivateVault
        {
            get
            {
                return !boxPrivateVault.Visible;
            }
            set
            {
                boxPrivateVault.Visible = !value;
            }
        }
        public bool HideSharedCredentials
        {
            get
            {
                return !boxCredentials.Visible;
            }
            set
            {
                boxCredentials.Visible = !value;
            }
        }

        public Connection SelectedConnection { get; private set; }

        /// <summary>
        /// Starts at 0, that is PAGE_CREDENTIALS, until the notebook reports a page switch.
        /// </summary>
        private uint CurrentPage { get; set; }

        #region Events
        private void OnDoubleClick(IConnectionSource source)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // An empty or null result from the generator keeps the password already typed.
            txtPassword.Text = !string.IsNullOrEmpty(password) ? password : txtPassword.Text;
        }

        private void OnModeChanged(object sender, SwitchPageArgs args)
        {
            CurrentPage = args.PageNum;
            SetControlState();
        }

        private void OnOk(object sender, EventArgs args)
        {
            if (CurrentPage == PAGE_CREDENTIALS)
            {
                this.SelectedConnection = treeVault.CurrentConnection;
            }
            else if (CurrentPage == PAGE_CUSTOM)
            {
                // Every custom selection gets the same fixed ID. The typed values are stored both
                // in the Host fields and in Credentials.
                SelectedConnection = new Connection
                {
                    ID = Guid.Parse("2904ECF2-D3B5-4912-95DC-93F091CA032D"),
                    Name = "Custom",
                    ConnectionType = ConnectionType.CredentialEntry,
                    HostUserName = this.txtUsername.Text,
                    HostDomain = this.txtDomain.Text,
                    HostPassword = this.txtPassword.Text,
                    Credentials =
                    {
                        UserName = this.txtUsername.Text,
                        Domain = this.txtDomain.Text,
                        Password = this.txtPassword.Text
                    }
                };
            }
            else if (CurrentPage == PAGE_PRIVATEVAULT)
            {
                SelectedConnection = treePrivateVault.CurrentConnection;
            }
            else
            {
                // An unknown page still answers Accept, but with no connection.
                SelectedConnection = null;
            }

            Respond(ResponseType.Accept);
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            // Only changes coming from an Entry trigger a reload.
            if (!(sender is Entry))
                return;

            RefreshConnections();
        }

        private void OnPrivateSearchChange(object sender, EventArgs args)
        {
            if (!(sender is Entry))
                return;

            RefreshPrivateConnections();
        }

        private void OnSelectionChange(IConnectionSource source)
        {
            SetControlState();
        }
        #endregion

        private void RefreshConnections()
        {
            // With no credentials the tree keeps whatever it showed before.
            if (this.credentials == null)
                return;

            var searchInput = this.txtSearch.Text.NullToEmpty();
            var finalConnections = new List<Connection>();

            foreach (Connection item in this.credentials)
            {
                // Groups are never listed. The search is a case-insensitive substring of
                // NameExpanded, so an empty search keeps every non-group entry.
                if (item.ConnectionType == ConnectionType.Group || !item.NameExpanded.ToLowerInvariant().Contains(searchInput.ToLowerInvariant())) 
                    continue;

                finalConnections.Add(item);
            }

            treeVault.LoadConnectionList(finalConnections.ToArray(), true);
            treeVault.ExpandAll();
        }

        private void RefreshPrivateConnections()
        {
            if (this.privateVaultCredentials == null)
                return;

            var searchInput = this.txtSearchPrivateVault.Text.NullToEmpty();
            var finalConnections = new List<Connection>();

            foreach (Connection item in this.privateVaultCredentials)
            {
                if (item.ConnectionType == ConnectionType.Group || !item.NameExpanded.ToLowerInvariant().Contains(searchInput.ToLowerInvariant()))
                    continue;

                finalConnections.Add(item);
            }

            treePrivateVault.LoadConnectionList(finalConnections.ToArray(), true);
            treePrivateVault.ExpandAll();
        }

        /// <summary>
        /// Ok needs a real entry selected, not the root or a group. The custom page always allows
        /// Ok, even with empty fields.
        /// </summary>
        private void SetControlState()
        {
            if (this.CurrentPage == PAGE_CREDENTIALS)
            {
                butOk.Sensitive = treeVault.CurrentConnection != null && !treeVault.IsConnectionRootSelected && !treeVault.IsGroupSelected;
            }
            else if (this.CurrentPage == PAGE_CUSTOM)
            {
                butOk.Sensitive = true;
            }
            else if (this.CurrentPage == PAGE_PRIVATEVAULT)
            {
                butOk.Sensitive = treePrivateVault.CurrentConnection != null && !treePrivateVault.IsConnectionRootSelected && !treePrivateVault.IsGroupSelected;
            }
        }
    }
}
