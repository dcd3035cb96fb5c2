/*
 * Edits a MySQL connection data source through a GTK form loaded from a builder definition, and
 * offers server and schema actions from the same form. The constructor binds the widgets, adds a
 * private vault page, then LoadGeneral and LoadAdvanced copy the data source into the widgets.
 * CommitIntoDataSource copies the widgets back, and every test, browse, create, update, view or
 * validate action calls it first, so those actions run against what is typed rather than what was
 * loaded. Save commits, validates, commits again and hands the data source to the private vault
 * page. Two-factor info and advanced parameters are kept in fields between dialogs and reach the
 * data source only on commit.
 */
using Client.Helpers;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Data;
using Properties = Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.DataSources
{
    public class MySQLConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Builder-bound widgets; these fields stay unset until Autoconnect in the private
        /// constructor fills them from the builder's objects.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.Button butTwoFactor;
        [Gtk.Builder.Object] private readonly Gtk.Button butCustomLogin;
        [Gtk.Builder.Object] private readonly Gtk.Button btnCreateDatabase;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkUserNameEditable;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkAlwaysAskPassword;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkAutoGoOffline;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkDisableLock;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkPromptOfflineOnStartup;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkIntegratedSecurity;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbIsAzure;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbLogin;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbPingMethod;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbCachingMode;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtName;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtHost;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtPassword;
        [Gtk.Builder.Object] private readonly Gtk.Button butPasswordGen;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtDatabase;
        [Gtk.Builder.Object] private readonly Gtk.Button butTestServer;
        [Gtk.Builder.Object] private readonly Gtk.Button butTestServer2;
        /// <summary>
        /// Holds the tab pages; the private vault page is inserted into it at position 2 in the
        /// constructor.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.Notebook notebook;
        /// <summary>
        /// Group of upgrade-related widgets whose sensitivity OnTextChanged switches as one unit.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgDatabaseUpgrade;
        [Gtk.Builder.Object] private readonly Gtk.SpinButton sbAutoRefresh;
        [Gtk.Builder.Object] private readonly Gtk.SpinButton sbCommandTimeout;
        [Gtk.Builder.Object] private readonly Gtk.SpinButton sbConnectionTimeout;
        [Gtk.Builder.Object] private readonly Gtk.SpinButton sbPort;

        /// <summary>
        /// Null when the constructor receives a data source of another type; loading is then
        /// skipped.
        /// </summary>
        private readonly MySQLConnectionDataSource dataSource;
        /// <summary>
        /// Working copy of the two-factor settings: cloned in LoadGeneral and replaced by
        /// OnTwoFactor. It is written into the data source on every commit, so the dialog edits
        /// this copy and never the loaded object directly.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;

        /// <summary>
        /// Buffered advanced parameter string. It changes only when the advanced settings window
        /// closes with OK and is written to the data source on commit.
        /// </summary>
        private string advancedParameters;

        /// <summary>
        /// Extra notebook page that owns the private vault settings; Save fails if its
        /// SaveDataSource returns false.
        /// </summary>
        private PrivateVaultDataSourceView privateVaultView;

        public MySQLConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.MySQLConnectionView"))
        {
        }

        /// <summary>
        /// Setting names offered to the advanced settings window as the keys it may edit.
        /// </summary>
        private readonly string[] availableSettings = { "Encrypt", "SslMode", "CertificateFile", "CertificatePassword", "Certificate Store Location", "Certificate Thumbprint", "AllowBatch", "AllowUserVariables", "AllowZeroDateTime", "ConvertZeroDateTime", "AutoEnlist", "CheckParameters", "UseProcedureBodies", "TableCache", "DefaultTableCacheAge", "UseAffectedRows", "UseCompression", "UseUsageAdvisor", "UsePerformanceMonitor", "Pooling", "MinimumPoolSize", "MaximumPoolSize", "ConnectionReset", "ConnectionLifeTime", "CacheServerProperties", "Keepalive", "ProcedureCacheSize", "Default Command Timeout", "Ignore Prepare", "Protocol", "PipeName", "Shared Memory Name", "CharSet" };
        /// <summary>
        /// Passed as the third argument of PopulateLocalized when filling the ping combo; the
        /// caching combo passes null there.
        /// </summary>
        private readonly PingOnlineMethod[] rejectPings = new PingOnlineMethod[] { PingOnlineMethod.OpenSessionCommand };

        private MySQLConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Gtk.Builder builder)
            : base(builder.GetObject("MainView").Handle)
        {
            // Must run before anything touches a widget field, since it binds the fields marked
            // with the builder attribute and hooks the handlers.
            builder.Autoconnect(this);

            this.dataSource = dataSource as MySQLConnectionDataSource;
            if (this.dataSource == null)
                return;

            privateVaultView = new PrivateVaultDataSourceView(this.dataSource);
            // Inserted before Translate and SetReadOnly run over the view, so the new page is
            // already in the notebook when those passes run.
            notebook.InsertPage(privateVaultView, new Gtk.Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 2);

            BuilderHelper.Translate(this);
            if (isReadOnly)
                BuilderHelper.SetReadOnly(this);

            // General fields load first. LoadGeneral also clones twoFactorInfo and sets the
            // two-factor button label.
            LoadGeneral();
            LoadAdvanced();
        }

        /// <summary>
        /// Connection string for the server alone. It works on a clone with Database blanked, so it
        /// can reach the server before the schema exists and the live data source keeps its
        /// database name.
        /// </summary>
        private string ServerConnectionString
        {
            get
            {
                var serverDataSource = dataSource.Clone() as MySQLConnectionDataSource;
                serverDataSource.Database = string.Empty;
                return serverDataSource.MySqlConnectionString;
            }
        }

        /// <summary>
        /// Returns false, leaving the dialog open, at the first failed check. Order: commit, name,
        /// database, form name, password rules, second commit, private vault save.
        /// </summary>
        public override bool Save()
        {
            CommitIntoDataSource();
            if (string.IsNullOrWhiteSpace(dataSource.Name))
            {
                UIManager.ShowValidationMessage(Properties.MsgResources.DatabaseNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(dataSource.Database))
            {
                UIManager.ShowValidationMessage(Properties.MsgResources.TheDatabaseFilenameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                UIManager.ShowValidationMessage(Properties.MsgResources.TheNameIsRequired);
                return false;
            }

            // Keeps the two options consistent: with "always ask" on, no password is stored; with
            // it off, the user name cannot be made editable.
            if (this.chkAlwaysAskPassword.Active)
                this.txtPassword.Text = string.Empty;
            else
                this.chkUserNameEditable.Active = false;


            // Committed again because the step above may have changed txtPassword or
            // chkUserNameEditable after the first commit.
            CommitIntoDataSource();

            if (!privateVaultView.SaveDataSource(dataSource))
                return false;

            return true;
        }

        /// <summary>
        /// Copies every widget value into the data source with no checks. Validation is left to
        /// Save and the action handlers.
        /// </summary>
        private void CommitIntoDataSource()
        {
            dataSource.TwoFactorInfo = twoFactorInfo;

            dataSource.Name = this.txtName.Text;
            dataSource.Host = this.txtHost.Text;

            dataSource.Port = sbPort.ValueAsInt;
            dataSource.User = this.txtUsername.Text;
            dataSource.Password = this.txtPassword.Text;
            dataSource.Database = this.txtDatabase.Text;
            dataSource.AlwaysAskForPassword = this.chkAlwaysAskPassword.Active;
            dataSource.UserNameEditable = this.chkUserNameEditable.Active;

            dataSource.IntegratedSecurity = this.chkIntegratedSecurity.Active;

            dataSource.AutoRefreshInterval = this.sbAutoRefresh.ValueAsInt;
            dataSource.AutoGoOffline = this.chkAutoGoOffline.Active;

            // Column 1 of each combo model holds the enum value that PopulateLocalized stored.
            // When no item is active, the data source keeps its previous value.
            if (cbPingMethod.GetActiveIter(out Gtk.TreeIter iter))
                dataSource.PingOnlineMethod = (PingOnlineMethod)cbPingMethod.Model.GetValue(iter, 1);

            if (cbCachingMode.GetActiveIter(out iter))
                dataSource.SessionCachingType = (SessionCachingType)cbCachingMode.Model.GetValue(iter, 1);

            dataSource.PromptForOfflineMode = this.chkPromptOfflineOnStartup.Active;
            dataSource.DisableLock = this.chkDisableLock.Active;

            dataSource.Timeout = this.sbConnectionTimeout.ValueAsInt;
            dataSource.CommandTimeout = this.sbCommandTimeout.ValueAsInt;

            dataSource.AdvancedParameters = advancedParameters;
        }

        /// <summary>
        /// Fills the general tab. It must run before LoadAdvanced only in the sense that both are
        /// called once from the constructor after Autoconnect.
        /// </summary>
        private void LoadGeneral()
        {
            twoFactorInfo = dataSource.TwoFactorInfo.Clone();
            SetTwoFactorButtonLabel();

            this.txtName.Text = dataSource.Name;
            this.sbPort.Value = dataSource.Port;
            this.txtHost.Text = dataSource.Host;

            this.txtUsername.Text = dataSource.User;
            this.txtPassword.Text = dataSource.Password;
            this.txtDatabase.Text = dataSource.Database;
            this.chkAlwaysAskPassword.Active = dataSource.AlwaysAskForPassword;
            this.chkUserNameEditable.Active = dataSource.UserNameEditable;

            this.chkIntegratedSecurity.Active = dataSource.IntegratedSecurity;

            // This runs after txtName has been set, so an empty name is replaced by the ID string
            // only on the data source, not in the text field.
            if (string.IsNullOrEmpty(dataSource.Name))
                dataSource.Name = dataSource.ID.ToString();
        }

        private void LoadAdvanced()
        {
            this.chkPromptOfflineOnStartup.Active = dataSource.PromptForOfflineMode;
            this.chkDisableLock.Active = dataSource.DisableLock;

            this.sbConnectionTimeout.Value = dataSource.Timeout;
            this.sbCommandTimeout.Value = dataSource.CommandTimeout;

            this.advancedParameters = dataSource.AdvancedParameters;

            // The predicate selects the entry equal to the data source's current value, so the
            // combo opens on the saved setting.
            EnumHelper.PopulateLocalized<SessionCachingType>(cbCachingMode, value => value == dataSource.SessionCachingType, null);

            this.sbAutoRefresh.Value = dataSource.AutoRefreshInterval;
            EnumHelper.PopulateLocalized<PingOnlineMethod>(cbPingMethod, value => value == dataSource.PingOnlineMethod, rejectPings);
            this.chkAutoGoOffline.Active = dataSource.AutoGoOffline;
        }

        /// <summary>
        /// Maps the working two-factor type to a localized label. Any type other than the three
        /// handled here, including none, gets the "None" label.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Properties.UIResources.LastPassTwoFactorAuthenticationType_GoogleAuthenticator), LocalizationManager.UICulture);
                    break;

                case TwoFactorAuthenticationType.Yubikey:
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Properties.UIResources.LastPassTwoFactorAuthenticationType_Yubikey), LocalizationManager.UICulture);
                    break;

                case TwoFactorAuthenticationType.Duo:
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Properties.UIResources.LastPassTwoFactorAuthenticationType_Duo), LocalizationManager.UICulture);
                    break;

                default:
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Properties.UIResources.LastPassTwoFactorAuthenticationType_None), LocalizationManager.UICulture);
                    break;
            }
        }

        /// <summary>
        /// The window gets the allowed keys and the current string. The new string is kept only on
        /// OK, and the window is destroyed on every response.
        /// </summary>
        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            DatabaseAdvancedSettingsWindow advancedSettingWindow = new DatabaseAdvancedSettingsWindow(availableSettings) { AdvancedSettings = advancedParameters };
            if (advancedSettingWindow.Run() == (int)Gtk.ResponseType.Ok)
                advancedParameters = advancedSettingWindow.AdvancedSettings;

            advancedSettingWindow.Destroy();
        }

        /// <summary>
        /// Lists the server's schemas so the user can pick one into txtDatabase. It requires a host
        /// and a passing server-level connection test before querying.
        /// </summary>
        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            CommitIntoDataSource();

            if (string.IsNullOrEmpty(dataSource.Host))
            {
                UIManager.ShowValidationMessage(Properties.MsgResources.TheHostIsRequired);
                return;
            }

            // Null credentials become empty strings before the connection string is built from
            // them.
            dataSource.User ??= string.Empty;
            dataSource.Password ??= string.Empty;

            string connectionString = ServerConnectionString;

            // TestConnection reports success as an empty or null string and failure as an error
            // message, which is appended after a blank line.
            string testConnectionResult = dataSource.TestConnection(connectionString);
            if (!string.IsNullOrEmpty(testConnectionResult))
            {
                UIService.ShowValidationMessage(Properties.MsgResources.UnableToConnectToTheServerCrLfCrLf + testConnectionResult);
                return;
            }

            DataTable databaseList = MySQLConnectionDataSource.GetDatabases(connectionString);
            if (databaseList == null)
                return;

            // One column that shows the SCHEMA_NAME field of each returned row, 250 pixels wide.
            var columns = new ColumnBinding[]
            {
                    new ColumnBinding
                    {
                        Name = "colDatabaseName",
                        HeaderText = Properties.UIResources.gbDatabaseName,
                        DataPropertyName = "SCHEMA_NAME",
                        Width = 250
                    }
            };

            SelectFromListWindow window = new SelectFromListWindow(databaseList, columns);
            // Cancel closes the window without a change. Any other response goes on to read the
            // selected row, which may still be null.
            if (window.Run() == (int)Gtk.ResponseType.Cancel)
            {
                window.Destroy();
                return;
            }

            DataRow db = window.Database;
            if (db == null)
            {
                window.Destroy();
                return;
            }

            this.txtDatabase.Text = (string)db["SCHEMA_NAME"];
            window.Destroy();

            // Re-committed so the data source's Database matches the name just placed in the text
            // field.
            CommitIntoDataSource();
        }

        /// <summary>
        /// Creates the schema named in txtDatabase, then runs the init script and the upgrader. It
        /// uses the server-only connection string because the schema does not exist yet.
        /// </summary>
        private void OnCreateDatabase(object sender, EventArgs args)
        {
            CommitIntoDataSource();

            var connectionString = ServerConnectionString;

            var testError = dataSource.TestConnection(connectionString);
            if(!string.IsNullOrEmpty(testError))
            {
                ShowHostError(testError, dataSource.Host);
                return;
            }

            try
            {
                // Stops with a message rather than running create and init over an existing
                // schema.
                if (MySQLHelper.SchemaExists(dataSource.Database, connectionString))
                {
                    UIService.ShowValidationMessage(Properties.MsgResources.SchemaAlreadyExists);
                    return;
                }

                MySQLHelper.CreateSchema(dataSource.Database, connectionString);

                MySQLHelper.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, connectionString);
                // A false result returns without the success message. Any exception from these
                // steps is logged and shown instead.
                var success = dataSource.Upgrader.Upgrade(true, null);
                if (!success)
                    return;

                UIService.ShowMessage(Properties.MsgResources.DatabaseCreationSuccessful);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowValidationMessage(Properties.MsgResources.UnableToCreateDatabaseCrLfCrLf + ex.Message);
            }
        }

        /// <summary>
        /// Tests the schema with the data source's connection string as it stands. It does not
        /// commit the form first.
        /// </summary>
        private void OnEmailSchema(object sender, EventArgs args)
        {
            var errorMsg = MySQLHelper.TestSchemaConnection(dataSource.MySqlConnectionString);
            if (string.IsNullOrEmpty(errorMsg))
            {
                UIService.ShowMessage(Properties.MsgResources.ConnectionToTheSchemaSuccessful);
                return;
            }

            UIService.ShowValidationMessage(Properties.MsgResources.UnableToConnectToSchemaCrLfCrLf + errorMsg);
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            string pwd = UIManager.ShowPasswordGenerator(true, null);
            // An empty or null result leaves the current password in place.
            this.txtPassword.Text = string.IsNullOrEmpty(pwd) ? this.txtPassword.Text : pwd;
        }

        /// <summary>
        /// Mirror of OnCreateDatabase for an existing schema. It fails with a message when the
        /// schema is absent, otherwise it runs the init script and the upgrade.
        /// </summary>
        private void OnUpdateDatabase(object sender, EventArgs args)
        {
            CommitIntoDataSource();

            var connectionString = ServerConnectionString;

            var testError = dataSource.TestConnection(connectionString);
            if(!string.IsNullOrEmpty(testError))
            {
                ShowHostError(testError, dataSource.Host);
                return;
            }

            try
            {
                if (!MySQLHelper.SchemaExists(dataSource.Database, connectionString))
                {
                    UIService.ShowValidationMessage(Properties.MsgResources.TheSchemaDoesNotExist);
                    return;
                }

                // Unlike create, the init script here runs on the full connection string, which
                // includes the schema.
                MySQLHelper.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, dataSource.MySqlConnectionString);
                var success = dataSource.Upgrader.Upgrade(true, null);
                if (success)
                    UIService.ShowMessage(Properties.MsgResources.DatabaseUpdateSuccessful);

            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowValidationMessage(Properties.MsgResources.UnableToUpdateSchemaCrLfCrLf + ex.Message);
            }
        }

        private void OnViewScript(object sender, EventArgs args)
        {
            // Commits first so the data source holds the current field values when the upgrade
            // script is read.
            CommitIntoDataSource();
            UIManager.ShowLogFile(dataSource.Upgrader.DBScriptFullUpgrade);
        }

        /// <summary>
        /// Commits the form, then tests the connection to the schema itself. OnTestServer tests
        /// only the server.
        /// </summary>
        private void OnTestDataBase(object sender, EventArgs args)
        {
            CommitIntoDataSource();
            var errorMsg = MySQLHelper.TestSchemaConnection(dataSource.MySqlConnectionString);
            if (string.IsNullOrEmpty(errorMsg))
            {
                UIService.ShowMessage(Properties.MsgResources.ConnectionToTheSchemaSuccessful);
                return;
            }

            UIService.ShowValidationMessage(Properties.MsgResources.UnableToConnectToSchemaCrLfCrLf + errorMsg);
        }

        private void OnTestServer(object sender, EventArgs args)
        {
            CommitIntoDataSource();
            var errorMsg = dataSource.TestConnection(ServerConnectionString);
            if (string.IsNullOrEmpty(errorMsg))
            {
                UIService.ShowMessage(Properties.MsgResources.ConnectionSuccessful);
                return;
            }
            ShowHostError(errorMsg, dataSource.Host);
        }

        private void OnTwoFactor(object sender, EventArgs args)
        {
            // Info is taken whatever response closes the window, so the window's own Info decides
            // whether the setting changes. The label is refreshed afterwards.
            TwoFactorConfigurationWindow twoFactorWindow = new TwoFactorConfigurationWindow(dataSource, twoFactorInfo);
            twoFactorWindow.Run();

            twoFactorInfo = twoFactorWindow.Info;
            twoFactorWindow.Destroy();
            SetTwoFactorButtonLabel();
        }


        private void OnManageCache(object sender, EventArgs args)
        {
            ActionService.DiagnoseOfflineCache(dataSource);
        }

        /// <summary>
        /// With "always ask" checked, the password entry and generator are disabled and the
        /// user-name-editable option is enabled; unchecked, the reverse. This matches the clearing
        /// rules in Save.
        /// </summary>
        private void OnAskPasswordToggle(object sender, EventArgs args)
        {
            this.butPasswordGen.Sensitive = this.txtPassword.Sensitive = !this.chkAlwaysAskPassword.Active;
            this.chkUserNameEditable.Sensitive = this.chkAlwaysAskPassword.Active;
        }

        /// <summary>
        /// Enables actions only when their inputs are filled. For example, host, user and password
        /// set with the database empty enables both test-server buttons but leaves the upgrade
        /// group disabled.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs args)
        {
            foreach (Gtk.Widget widget in sgDatabaseUpgrade.Widgets)
            {
                widget.Sensitive = !string.IsNullOrEmpty(txtHost.Text) && !string.IsNullOrEmpty(txtUsername.Text) && !string.IsNullOrEmpty(txtPassword.Text) && !string.IsNullOrEmpty(txtDatabase.Text);
            }

            butTestServer.Sensitive = butTestServer2.Sensitive = !string.IsNullOrEmpty(txtHost.Text) && !string.IsNullOrEmpty(txtUsername.Text) && !string.IsNullOrEmpty(txtPassword.Text);
        }

        /// <summary>
        /// Commits the form, runs a connection test with a null argument instead of the server
        /// string, then runs the data source's own validation labelled with the lowercased schema
        /// caption.
        /// </summary>
        public void OnValidateDatabase(object sender, EventArgs args)
        {
            CommitIntoDataSource();

            var error = dataSource.TestConnection(null);
            if (!string.IsNullOrEmpty(error))
            {
                ShowHostError(error, dataSource.Host);
                return;
            }

            ValidateDatabase(dataSource, Properties.UIResources.lblSchema.ToLower());
        }

        private void ShowHostError(string errorMessage, string host)
        {
            // Message layout: the formatted host line, a blank line, then the raw error text.
            UIService.ShowValidationMessage($"{string.Format(Properties.MsgResources.UnableToConnectToHostX, host)}{Environment.NewLine}{Environment.NewLine}{errorMessage}");
        }

        /// <summary>
        /// Wraps the data source's validation in a wait indicator. It returns true only when
        /// validation passes, shows a success message unless silent, and turns exceptions into a
        /// logged error and a false result.
        /// </summary>
        private bool ValidateDatabase(DatabaseConnectionDataSource datasource, string databaseOrSchema, bool silent = false, bool showUpgrade = false)
        {
            UIService.ShowWaitProgress(string.Format(Properties.MsgResources.ValidatingX, databaseOrSchema));
            try
            {
                // A false result returns without a message from this method. showUpgrade is passed
                // straight through.
                if (!datasource.ValidateDatabase(null, Window.ToIWindow(), showUpgrade))
                    return false;

                if (!silent)
                    UIService.ShowMessage(string.Format(Properties.MsgResources.XPassedBasicValidation, databaseOrSchema));

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowValidationMessage(string.Format(Properties.MsgResources.UnableToUpdateXCrLfCrLf, databaseOrSchema) + ex.Message);
                return false;
            }
            finally
            {
                // Runs on every path, including early return and exception, so the wait indicator
                // never stays open.
                UIService.HideWaitProgress();
            }
        }
    }
}
