/*
 * Lets the user edit a cloud database connection: the server, user name, database, caching mode,
 * ping method, two-factor settings and a private vault tab. The constructor copies the data
 * source's values into Glade-built widgets. It keeps a cloned TwoFactorInfo that the two-factor
 * dialog edits. Save validates the entries, clears the offline cache when the server, user or
 * database changed while caching was in use, then writes every widget back to the data source.
 * OnDatabaseSelect logs in with a throwaway data source, lists the user's databases and fills the
 * database name and ID from the row the user picks.
 */
using Client.Helpers;
using Client.Windows;
using Client.Windows.Email;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Daldevel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Resources;
using Gdk;
using Gtk;
using System;
using System.Data;

namespace Client.Views.DataSources
{
    public class
        RDMOConnectionView : BaseDataSourceView
    {
        [Builder.Object]
        private readonly Image imgCreateDataSource;
        [Builder.Object]
        private readonly Label createFreeAccount;
        [Builder.Object]
        private readonly Entry txtName;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtDatabase;
        [Builder.Object]
        private readonly Entry txtDatabaseId;
        [Builder.Object]
        private readonly Button butTwoFactor;
        [Builder.Object]
        private readonly CheckButton ckbPromptForCredentials;
        [Builder.Object]
        private readonly CheckButton ckbPromptOfflineMode;
        [Builder.Object]
        private readonly ComboBox cbCachingMode;
        [Builder.Object]
        private readonly ComboBox cbPingOnlineMethod;
        [Builder.Object]
        private readonly ComboBox cbServer;
        [Builder.Object]
        private readonly ListStore cachingModeStore;
        [Builder.Object]
        private readonly ListStore pingOnlineMethodStore;
        [Builder.Object]
        private readonly ListStore serverStore;
        [Builder.Object]
        private readonly Notebook notebook;
        /// <summary>
        /// Created only when the data source is an RDMOConnectionDataSource; Save delegates the
        /// vault settings to it last.
        /// </summary>
        private readonly PrivateVaultDataSourceView privateVaultView;
        private readonly RDMOConnectionDataSource dataSource;
        /// <summary>
        /// Working copy of the data source's two-factor settings. The dialog edits this copy, and
        /// it is written back to the data source only in Save.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;

        public RDMOConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.RDMOConnectionView"))
        {
        }


        /// <summary>
        /// The DataPropertyName values must match the column names that OnDatabaseSelect reads from
        /// the selected row.
        /// </summary>
        private static readonly ColumnBinding[] SelectListBinding =
        {
            new ColumnBinding {Name = "colDatabaseName", HeaderText = UIResources.gbDatabaseName,  DataPropertyName = "DataSourceName"},
            new ColumnBinding {Name = "colDatabaseDescription", HeaderText = UIResources.gbDescription, DataPropertyName = "DataSourceDescription"},
            new ColumnBinding {Name = "colDatabaseSubscriptionType", HeaderText = UIResources.gbSubscriptionType,  DataPropertyName = "DataSourceSubscriptionType"}
        };

        /// <summary>
        /// The base view wraps the native handle of the builder's "MainView" widget, so this view
        /// is that widget.
        /// </summary>
        private RDMOConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetObject("MainView").Handle)
        {
            // Fills every [Builder.Object] field and wires the signal handlers, so it must run
            // before any field below is touched.
            builder.Autoconnect(this);

            this.dataSource = dataSource as RDMOConnectionDataSource;

            // Any other data source type leaves the view unpopulated, with privateVaultView still
            // null.
            if (this.dataSource == null)
                return;

            privateVaultView = new PrivateVaultDataSourceView(this.dataSource);
            // Inserted at index 1, so the vault tab becomes the second page of the notebook.
            notebook.InsertPage(privateVaultView, new Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 1);

            BuilderHelper.Translate(this);

            if (isReadOnly)
                BuilderHelper.SetReadOnly(this);

            // Cloned so that changes made in the two-factor dialog are discarded if the view is
            // never saved.
            twoFactorInfo = dataSource.TwoFactorInfo.Clone();

            imgCreateDataSource.Pixbuf = ImageResources.RibbonAddSmall;

            string linkText = createFreeAccount.Text;
            // Wrapping the label text in an anchor makes GTK render it as a link and raise
            // activate-link, which OnCreateFreeAccount handles.
            createFreeAccount.Markup = "<a href=\"dummy\">" + linkText + "</a>";

            txtName.Text = dataSource.Name;
            txtUsername.Text = this.dataSource.UserName;
            txtDatabase.Text = this.dataSource.DataSourceName;
            txtDatabaseId.Text = this.dataSource.DataSourceID;
            ckbPromptForCredentials.Active = dataSource.AlwaysAskForPassword;
            ckbPromptOfflineMode.Active = dataSource.PromptForOfflineMode;

            SetTwoFactorButtonLabel();

            // serverStore may be null, in which case nothing is appended and no server row is
            // selected. Otherwise the saved server becomes a row and is made active so it shows in
            // the combo's entry.
            TreeIter iter = serverStore?.AppendValues(this.dataSource.Server) ?? TreeIter.Zero;

            if (!iter.Equals(TreeIter.Zero))
            {
                cbServer.SetActiveIter(iter);
            }
            // The predicate marks the row whose value equals the saved setting, so the combo opens
            // on the current choice.
            EnumHelper.PopulateLocalized(cbCachingMode, value => value == dataSource.SessionCachingType, SessionCachingType.Read);
            EnumHelper.PopulateLocalized(cbPingOnlineMethod, value => value == dataSource.PingOnlineMethod, PingOnlineMethod.RdmOnline, PingOnlineMethod.Icmp);

            // A data source with an empty name gets its ID string as its name on the model.
            // txtName was filled earlier, so the entry shows the value it had before this step.
            if (string.IsNullOrEmpty(dataSource.Name))
            {
                dataSource.Name = dataSource.ID.ToString();
            }
        }

        /// <summary>
        /// Reads the enum value from column 1 of the active row. When no row is active, it falls
        /// back to the value stored on the data source.
        /// </summary>
        private SessionCachingType CurrentCachingMode
        {
            get
            {
                if (cbCachingMode.GetActiveIter(out var iter))
                {
                    return (SessionCachingType)cachingModeStore.GetValue(iter, 1);
                }
                return dataSource.SessionCachingType;
            }
        }

        private PingOnlineMethod CurrentPingMethod
        {
            get
            {
                if (cbPingOnlineMethod.GetActiveIter(out var iter))
                {
                    return (PingOnlineMethod)pingOnlineMethodStore.GetValue(iter, 1);
                }
                return dataSource.PingOnlineMethod;
            }
        }

        /// <summary>
        /// Returns false and leaves the data source untouched when a required field is empty or the
        /// edition check fails. The checks run in this order: name, server, database, edition.
        /// </summary>
        public override bool Save()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(cbServer.Entry.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtDatabase.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDatabaseNameIsRequired);
                return false;
            }

            // SubscriptionType may have just been set by OnDatabaseSelect. A Pro or Enterprise
            // database is therefore refused here unless this is the enterprise edition.
            if (!RegistrationService.IsEnterpriseEdition)
            {
                if (dataSource.SubscriptionType == RDMOSubscriptionType.Enterprise || dataSource.SubscriptionType == RDMOSubscriptionType.Pro)
                {
                    UIManager.ShowFeatureNotSupported(string.Format(MsgResources.EnterpriseAndProRDMODatabasesAreOnlySupportedInTheXEdition, RegistrationService.EnterpriseLabel));
                    return false;
                }
            }

            // Any caching mode other than None maps to CloudServer. This runs before
            // IsOfflineCacheDirty, so that check sees the new OfflineMode.
            dataSource.OfflineMode = CurrentCachingMode == SessionCachingType.None ? OfflineMode.None : OfflineMode.CloudServer;

            // Must run before the copies below, because it compares the widgets with the values
            // still held by the data source. For example, changing the server while Read caching
            // is on makes it return true, and the cache is cleared.
            if (IsOfflineCacheDirty())
            {
                OfflineManager.ClearCache(dataSource, null);
            }

            dataSource.Name = txtName.Text;
            dataSource.UserName = txtUsername.Text;
            dataSource.DataSourceName = txtDatabase.Text;
            dataSource.DataSourceID = txtDatabaseId.Text;
            dataSource.Server = cbServer.Entry.Text;
            dataSource.AlwaysAskForPassword = ckbPromptForCredentials.Active;
            dataSource.PromptForOfflineMode = ckbPromptOfflineMode.Active;
            dataSource.TwoFactorInfo = twoFactorInfo;

            // If no caching row is active, Save returns false. By this point the fields above have
            // already been written.
            if (!cbCachingMode.GetActiveIter(out var iter))
                return false;

            dataSource.SessionCachingType = (SessionCachingType)cachingModeStore.GetValue(iter, 1);

            if (!cbPingOnlineMethod.GetActiveIter(out var pingIter))
                return false;

            dataSource.PingOnlineMethod = (PingOnlineMethod)pingOnlineMethodStore.GetValue(pingIter, 1);

            if (!privateVaultView.SaveDataSource(dataSource))
                return false;

            return true;
        }

        /// <summary>
        /// ConnectBefore runs this handler ahead of GTK's default link handling. Setting RetVal
        /// stops the default handler from trying to open the placeholder href.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCreateFreeAccount(object sender, ActivateLinkArgs args)
        {
            // On a development computer whose server is not the default cloud address, a fixed web
            // page opens instead. RetVal is left unset in that case.
            if (SystemService.IsDevelopmentComputer && dataSource.Server != "https://cloud.vendor.example")
            {
                TrackingManager.OpenUrl("https://cloud.vendor.example/default.aspx");
                return;
            }

            ActionService.CreateRDMOAccount();

            // consider the event processed and do not call default handler
            args.RetVal = true;
        }

        /// <summary>
        /// Needs a user name and an internet connection, and returns silently without the
        /// connection.
        /// </summary>
        private void OnDatabaseSelect(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired, null, null);
                return;
            }

            if (!NetworkHelper.IsInternetConnected)
                return;

            DataTable dataTable;

            // A separate data source holds the login, so the one being edited is not changed by
            // the login.
            var rdmConnectionDataSource = new RDMOConnectionDataSource
            {
                Server = cbServer.Entry.Text,
                UserName = txtUsername.Text
            };

            rdmConnectionDataSource.DoLogin();

            // The user dismissed the login, so nothing is listed.
            if (rdmConnectionDataSource.UserCancelled)
                return;

            dataTable = rdmConnectionDataSource.GetDataSources(rdmConnectionDataSource.Server, rdmConnectionDataSource.UserName);

            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                UIManager.ShowErrorMessage(MsgResources.NoDataSourceFoundOrInvalidUserNameEntered, null, null);
                return;
            }

            SelectFromListWindow window = new SelectFromListWindow(dataTable, SelectListBinding);

            if (window.Run() == (int)ResponseType.Cancel)
                return;

            var row = window.Database;

            if (row == null)
                return;

            // The subscription type is set on the model immediately, not in Save. A string
            // matching none of these cases leaves the previous value in place.
            switch (row["DataSourceSubscriptionType"].ToString())
            {
                case "Unknown":
                    dataSource.SubscriptionType = RDMOSubscriptionType.Unknown;
                    break;
                case "None":
                    dataSource.SubscriptionType = RDMOSubscriptionType.None;
                    break;
                case "Basic":
                    dataSource.SubscriptionType = RDMOSubscriptionType.Basic;
                    break;
                case "Pro":
                    dataSource.SubscriptionType = RDMOSubscriptionType.Pro;
                    break;
                case "Enterprise":
                    dataSource.SubscriptionType = RDMOSubscriptionType.Enterprise;
                    break;
            }

            // Only the entries change here; the name and ID reach the data source when Save copies
            // them.
            txtDatabase.Text = row["DataSourceName"].ToString();
            txtDatabaseId.Text = row["DataSourceID"].ToString();
        }

        private void OnDatabaseAdd(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl("https://cloud.vendor.example/default.aspx");
        }

        /// <summary>
        /// The dialog receives the working copy. Whatever it returns in Info replaces that copy,
        /// whichever way the dialog was closed, and the button label is refreshed to match.
        /// </summary>
        private void OnTwoFactor(object sender, EventArgs args)
        {
            var window = new TwoFactorConfigurationWindow(dataSource, twoFactorInfo);
            window.Run();
            twoFactorInfo = window.Info;
            window.Destroy();

            SetTwoFactorButtonLabel();
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            UIManager.ShowDiagnoseMCDFOfflineCache(dataSource);
        }

        /// <summary>
        /// Offline-mode prompting is meaningful only with Write caching, so the checkbox is
        /// sensitive in that mode only.
        /// </summary>
        private void OnCachingModeChange(object sender, EventArgs args)
        {
            ckbPromptOfflineMode.Sensitive = CurrentCachingMode == SessionCachingType.Write;
        }

        /// <summary>
        /// Returns false when both the saved caching type and the offline mode are None, since no
        /// cache can exist then. Otherwise any change to the server, user name or database makes
        /// the existing cache stale.
        /// </summary>
        private bool IsOfflineCacheDirty()
        {
            if (dataSource.SessionCachingType == SessionCachingType.None
                && dataSource.OfflineMode == OfflineMode.None)
            {
                return false;
            }

            return cbServer.Entry.Text != dataSource.Server
                   || txtUsername.Text != dataSource.UserName
                   || txtDatabase.Text != dataSource.DataSourceName;
        }

        /// <summary>
        /// Each known authentication type gets its own translated label. Any other value, including
        /// none, falls to the default case.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator: butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator", LocalizationManager.UICulture); break;
                case TwoFactorAuthenticationType.Yubikey: butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey", LocalizationManager.UICulture); break;
                case TwoFactorAuthenticationType.Duo: butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo", LocalizationManager.UICulture); break;
                default: butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None", LocalizationManager.UICulture); break;
            }
        }
    }
}
