/*
 * Edits a SQL Server connection data source through a GTK form loaded from a builder resource.
 * LoadGeneral, LoadSettings and LoadAdvanced copy the data source's values into widgets and into
 * private fields: two-factor info, advanced parameters, login mode and the database-login flag.
 * CommitIntoDataSource copies them back, and most server and database actions call it first so
 * they act on what is on screen. Server-level actions (test, browse, create, update) work on a
 * clone whose Database is cleared and whose password comes from the password entry, while
 * database-level actions use the data source itself. Save validates, adjusts dependent fields,
 * commits again and lets the private vault view finish the save.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Client.Helpers;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.AddOn.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using ActionService = Daldevel.RemoteDesktopManager.Kernel.ActionService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.DataSources
{
    public partial class SQLServerConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Advanced-setting keys handed to DatabaseAdvancedSettingsWindow in OnAdvancedSettings;
        /// adding a key here is what offers it in that window.
        /// </summary>
        private readonly string[] availableSettings = {
            AdvancedSettingsManager.CONNECTION_SQLSERVER_ENABLED_PROTOCOLS_KEY,
            AdvancedSettingsManager.CONNECTION_SQLSERVER_ENCRYPT_KEY,
            AdvancedSettingsManager.CONNECTION_SQLSERVER_TRUST_SERVER_CERTIFICATE_KEY,
            AdvancedSettingsManager.CONNECTION_SQLSERVER_HOST_NAME_IN_CERTIFICATE_KEY,
            AdvancedSettingsManager.CONNECTION_SQLSERVER_CONNECT_RETRY_COUNT_KEY,
            AdvancedSettingsManager.CONNECTION_SQLSERVER_CONNECT_RETRY_INTERVAL_KEY,
            AdvancedSettingsManager.CONNECTION_SQLSERVER_PACKET_SIZE_KEY,
            AdvancedSettingsManager.SQL_CONNECTION_POOLING,
            AdvancedSettingsManager.SQL_CONNECTION_REJOIN_DTC_TRNAS_REQUEST_BI_LKUP_ENABLED,
            AdvancedSettingsManager.SQL_CONNECTION_RESET,
            AdvancedSettingsManager.SQL_CONNECTION_TIMEOUT,
            AdvancedSettingsManager.SQL_CONNECTION_TRUSTED_CONNECTION_KEY,
            AdvancedSettingsManager.SQL_CONNECTION_TRUST_SERVER_CERTIFICATES,
            AdvancedSettingsManager.SQL_MARS_CONNECTION_ENABLED,
            AdvancedSettingsManager.SQL_MARS_CONNECTION_ENABLED_ALTERNATE,
            AdvancedSettingsManager.SQL_TWO_PART_NAME,
            AdvancedSettingsManager.SQL_INTEGRATED_SECURITY
        };
        
        #region Access from builder file

#pragma warning disable 649
        /// <summary>
        /// Filled from the builder file through the Builder.Object attribute rather than by
        /// assignment, which is why warning 649 (field never assigned) is suppressed around this
        /// block.
        /// </summary>
        [Builder.Object] private readonly Button butTwoFactor;
        [Builder.Object] private readonly Button butCustomLogin;
        [Builder.Object] private readonly Button btnCreateDatabase;
        [Builder.Object] private readonly CheckButton chkUserNameEditable;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly CheckButton chkAutoGoOffline;
        [Builder.Object] private readonly CheckButton chkPromptOfflineOnStartup;
        [Builder.Object] private readonly CheckButton chkAllowBetaUpgrade;
        /// <summary>
        /// Its model stores a SqlServerDataSourceType in column 1; Save maps it to the boolean
        /// SqlAzure flag.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbIsAzure;
        
        /// <summary>
        /// Column 1 of the model holds the SqlServerLoginMode that OnLoginModeChanged reads into
        /// loginMode.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbLogin;
        [Builder.Object] private readonly ComboBox cbPingMethod;
        [Builder.Object] private readonly ComboBox cbCachingMode;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Button butPasswordGen;
        [Builder.Object] private readonly Entry txtDatabase;
        [Builder.Object] private readonly Entry txtCustomUsername;
        [Builder.Object] private readonly Entry txtCustomPassword;
        /// <summary>
        /// Both test buttons are enabled and disabled together in OnTextChanged.
        /// </summary>
        [Builder.Object] private readonly Button butTestServer;
        [Builder.Object] private readonly Button butTestServer2;
        [Builder.Object] private readonly Notebook notebook;
        [Builder.Object] private readonly Popover popCustomLogin;
        /// <summary>
        /// Every widget in this size group has its sensitivity recomputed on each text change, so a
        /// widget added to the group inherits the database-upgrade enabling rule.
        /// </summary>
        [Builder.Object] private readonly SizeGroup sgDatabaseUpgrade;
        [Builder.Object] private readonly SpinButton sbAutoRefresh;
        [Builder.Object] private readonly SpinButton sbCommandTimeout;
        [Builder.Object] private readonly SpinButton sbConnectionTimeout;
#pragma warning restore 649

        #endregion

        private readonly SQLServerConnectionDataSource dataSource;

        /// <summary>
        /// Passed as the exclusion argument when cbLogin is populated, so these modes are not
        /// offered as login choices.
        /// </summary>
        private readonly SqlServerLoginMode[] rejectedLoginModes =
        {
            SqlServerLoginMode.MasterDatabase,
            SqlServerLoginMode.SystemEventLog,
            SqlServerLoginMode.SystemHealthSessionUserName,
            SqlServerLoginMode.UserXEventsServer
        };

        /// <summary>
        /// Passed as the exclusion argument when cbPingMethod is populated.
        /// </summary>
        private readonly PingOnlineMethod[] rejectPings =
        {
            PingOnlineMethod.ICMP,
            PingOnlineMethod.ProtocolTcp
        };

        /// <summary>
        /// A clone of the data source's two-factor info taken in LoadGeneral; OnTwoFactor replaces
        /// it, and it reaches the data source only through CommitIntoDataSource.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;
        /// <summary>
        /// Raw advanced-parameter string kept between LoadAdvanced, the advanced-settings window
        /// and CommitIntoDataSource.
        /// </summary>
        private string advancedParameters;
        /// <summary>
        /// True only while the Customize Login mode is selected or after the custom-login popover
        /// is confirmed; written to UseDBLogin on commit.
        /// </summary>
        private bool useDBLogin;
        /// <summary>
        /// Save returns false when this view's SaveDataSource fails, so the overall save depends on
        /// it.
        /// </summary>
        private PrivateVaultDataSourceView privateVaultView;
        /// <summary>
        /// Set only by OnLoginModeChanged; it drives the custom-login button, the clearing of
        /// custom credentials in Save and the enabling rules in OnTextChanged.
        /// </summary>
        private SqlServerLoginMode loginMode;

        /// <summary>
        /// Creates the builder for the named view resource and passes it to the three-argument
        /// constructor.
        /// </summary>
        public SQLServerConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.SQLServerConnectionView"))
        {
        }

        public override bool Save()
        {
            // This first commit lets validation read the values currently typed in the form.
            this.CommitIntoDataSource();
            //validation
            if (string.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                UIManager.ShowValidationMessage(MsgResources.DatabaseNameIsRequired);
                return false;
            }

            // A blank database name stops the save here, before any qualification below runs.
            if (string.IsNullOrWhiteSpace(this.dataSource.Database))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDatabaseFilenameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheNameIsRequired);
                return false;
            }

            //qualifications
            if (this.chkAlwaysAskPassword.Active)
            {
                this.txtPassword.Text = string.Empty;
            }
            else
            {
                this.chkUserNameEditable.Active = false;
            }

            // Custom credentials are kept only for Customize Login, so switching away and saving
            // erases them.
            if (loginMode != SqlServerLoginMode.CustomizeLogin)
            {
                this.txtCustomUsername.Text = string.Empty;
                this.txtCustomPassword.Text = string.Empty;
            }

            // A second commit is required because the qualifications above changed widget text and
            // check states after the first one.
            this.CommitIntoDataSource();
            this.dataSource.LoginMode = loginMode;

            // Only the SqlAzure entry sets the flag; for example, choosing SqlServer stores false.
            // With no active entry the flag keeps its previous value.
            if (cbIsAzure.GetActiveIter(out TreeIter iter))
            {
                this.dataSource.SqlAzure = (SqlServerDataSourceType)cbIsAzure.Model.GetValue(iter, 1) == SqlServerDataSourceType.SqlAzure;
            }

            if (!this.privateVaultView.SaveDataSource(this.dataSource))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies every form value and private field into the data source without validating;
        /// callers validate afterwards.
        /// </summary>
        private void CommitIntoDataSource()
        {
            dataSource.TwoFactorInfo = this.twoFactorInfo;
            dataSource.Name = this.txtName.Text;
            dataSource.Server = this.txtHost.Text;
            dataSource.User = this.txtUsername.Text;
            dataSource.Password = this.txtPassword.Text;
            dataSource.DBLoginUserName = this.txtCustomUsername.Text;
            dataSource.DBLoginPassword = this.txtCustomPassword.Text;
            dataSource.Database = this.txtDatabase.Text;
            dataSource.AlwaysAskForPassword = this.chkAlwaysAskPassword.Active;
            dataSource.UserNameEditable = this.chkUserNameEditable.Active;
            dataSource.UseDBLogin = useDBLogin;
            dataSource.LoginMode = loginMode;
            dataSource.AutoRefreshInterval = this.sbAutoRefresh.ValueAsInt;
            dataSource.AutoGoOffline = this.chkAutoGoOffline.Active;
            // Combo values are written only when an entry is active, so an empty selection leaves
            // the stored ping method unchanged.
            if (this.cbPingMethod.GetActiveIter(out TreeIter iter))
            {
                dataSource.PingOnlineMethod = (PingOnlineMethod)this.cbPingMethod.Model.GetValue(iter, 1);
            }

            if (this.cbCachingMode.GetActiveIter(out iter))
            {
                dataSource.SessionCachingType = (SessionCachingType)this.cbCachingMode.Model.GetValue(iter, 1);
            }

            dataSource.PromptForOfflineMode = this.chkPromptOfflineOnStartup.Active;
            dataSource.Timeout = this.sbConnectionTimeout.ValueAsInt;
            dataSource.CommandTimeout = this.sbCommandTimeout.ValueAsInt;
            dataSource.AllowBetaDatabaseUpgrade = this.chkAllowBetaUpgrade.Active;
            dataSource.AdvancedParameters = this.advancedParameters;
        }

        private void LoadGeneral()
        {
            // Cloned so that edits in the two-factor window stay local until the next commit.
            this.twoFactorInfo = this.dataSource.TwoFactorInfo.Clone();
            this.txtName.Text = this.dataSource.Name;
            this.txtHost.Text = this.dataSource.Server;
            this.txtUsername.Text = this.dataSource.User;
            this.txtPassword.Text = this.dataSource.Password;
            this.txtCustomUsername.Text = this.dataSource.DBLoginUserName;
            this.txtCustomPassword.Text = this.dataSource.DBLoginPassword;
            this.txtDatabase.Text = this.dataSource.Database;
            this.chkAlwaysAskPassword.Active = this.dataSource.AlwaysAskForPassword;
            this.chkUserNameEditable.Active = this.dataSource.UserNameEditable;
            this.useDBLogin = this.dataSource.UseDBLogin;
            this.SetTwoFactorButtonLabel();
            // The stored boolean selects either SqlAzure or SqlServer; SqlAzureManagedInstance is
            // passed as an exclusion and so can never be preselected.
            cbIsAzure.PopulateLocalized<SqlServerDataSourceType>(
                value => value == (dataSource.SqlAzure ? SqlServerDataSourceType.SqlAzure : SqlServerDataSourceType.SqlServer),
                new[] { SqlServerDataSourceType.SqlAzureManagedInstance });

            cbLogin.PopulateLocalized<SqlServerLoginMode>(
                value => value == dataSource.LoginMode,
                rejectedLoginModes);

            // The fallback name is written to the data source after txtName has already been
            // filled, so the entry keeps the empty text.
            if (string.IsNullOrEmpty(this.dataSource.Name))
            {
                this.dataSource.Name = this.dataSource.ID.ToString();
            }
        }

        private void LoadSettings()
        {
            this.sbAutoRefresh.Value = dataSource.AutoRefreshInterval;
            cbPingMethod.PopulateLocalized<PingOnlineMethod>(
                value => value == this.dataSource.PingOnlineMethod,
                rejectPings);
            this.chkAutoGoOffline.Active = this.dataSource.AutoGoOffline;
        }

        private void LoadAdvanced()
        {
            this.chkPromptOfflineOnStartup.Active = this.dataSource.PromptForOfflineMode;
            this.sbConnectionTimeout.Value = this.dataSource.Timeout;
            this.sbCommandTimeout.Value = this.dataSource.CommandTimeout;
            this.chkAllowBetaUpgrade.Active = this.dataSource.AllowBetaDatabaseUpgrade;
            this.advancedParameters = this.dataSource.AdvancedParameters;
            cbCachingMode.PopulateLocalized<SessionCachingType>(
                value => value == this.dataSource.SessionCachingType,
                null);
        }

        /// <summary>
        /// Chooses a localized label for each two-factor type handled by the switch; any other
        /// type, including none, gets the "None" label.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (this.twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuth:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator",
                    LocalizationManager.UICulture);
                    break;
                case TwoFactorAuthenticationType.YubiKey:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey",
                    LocalizationManager.UICulture);
                    break;
                case TwoFactorAuthenticationType.DUO:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo",
                    LocalizationManager.UICulture);
                    break;
                default:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None",
                    LocalizationManager.UICulture);
                    break;
            }
        }

        /// <summary>
        /// The window edits a copy of advancedParameters; the result replaces the field only on OK,
        /// so Cancel or closing keeps the old text.
        /// </summary>
        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            DatabaseAdvancedSettingsWindow window = new DatabaseAdvancedSettingsWindow(availableSettings)
            {
                AdvancedSettings = this.advancedParameters
            };

            if (window.Run() == (int)ResponseType.Ok)
            {
                this.advancedParameters = window.AdvancedSettings;
            }

            window.Destroy();
        }

        /// <summary>
        /// Lets the user pick a database from the server: it checks the host, tests a server-level
        /// connection, lists the databases and writes the chosen name into txtDatabase.
        /// </summary>
        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            if (string.IsNullOrEmpty(this.dataSource.Server))
            {
                UIManager.ShowValidationMessage(MsgResources.TheHostIsRequired);
                return;
            }

            // Null credentials become empty strings before the clone is taken, so the clone never
            // carries a null user or password.
            this.dataSource.User = this.dataSource.User ?? string.Empty;
            this.dataSource.Password = this.dataSource.Password ?? string.Empty;

            // The connection test runs on a clone with Database cleared, so it targets the server
            // and leaves the name stored on the edited source untouched.
            var sqlServerConnectionDataSource = this.dataSource.Clone() as SQLServerConnectionDataSource;
            sqlServerConnectionDataSource.Database = string.Empty;
            sqlServerConnectionDataSource.ConnectionPassword = this.txtPassword.Text.ToSecureString();

            string sqlServerConnectionString = sqlServerConnectionDataSource.SqlServerConnectionString;
            string errorMessage = sqlServerConnectionDataSource.TestConnection(sqlServerConnectionString);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + errorMessage);
                return;
            }

            // A null table ends the browse without a message.
            DataTable databases = SQLServerConnectionDataSource.GetDatabases(sqlServerConnectionString);
            if (databases == null)
            {
                return;
            }

            // The single column binds to the "database_name" field of the returned table, the same
            // field read back from the selected row below.
            var columns = new[]
            {
                new ColumnBinding
                {
                    Name = "colDatabaseName",
                    HeaderText = UIResources.gbDatabaseName,
                    DataPropertyName = "database_name",
                    Width = 250
                }
            };

            SelectFromListWindow window = new SelectFromListWindow(databases, columns);
            if (window.Run() == (int)ResponseType.Cancel)
            {
                window.Destroy();
                return;
            }

            DataRow database = window.Database;
            if (database == null)
            {
                window.Destroy();
                return;
            }

            // Setting the text does not update the data source by itself; the commit that follows
            // copies it over.
            this.txtDatabase.Text = (string)database["database_name"];
            window.Destroy();

            this.CommitIntoDataSource();
        }

        /// <summary>
        /// Creates and initialises a new database. The steps are a server-level connection test,
        /// getting a name (expanded from variables or asked for), collecting creation settings, a
        /// name-character check and an existence check. Then the database is created, the init
        /// script runs, an upgrade follows and the settings are applied.
        /// </summary>
        private void OnCreateDatabase(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            var sqlServerConnectionDataSource = this.dataSource.Clone() as SQLServerConnectionDataSource;
            sqlServerConnectionDataSource.Database = string.Empty;
            sqlServerConnectionDataSource.ConnectionPassword = this.txtPassword.Text.ToSecureString();

            string sqlServerConnectionString = sqlServerConnectionDataSource.SqlServerConnectionString;
            string errorMessage = sqlServerConnectionDataSource.TestConnection(sqlServerConnectionString);
            // Expanded before the connection check. For example, a name made only of a variable
            // that expands to nothing leads to the name prompt below.
            string databaseName = VariableManager.ExpandVariables(this.dataSource.Database);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + errorMessage);
                return;
            }

            if (string.IsNullOrEmpty(databaseName))
            {
                NewNameWindow windowDbName = new NewNameWindow(UIResources.lblSQLServer,
                    ImageResources.RibbonDataSourcesLarge.ToPixbuf());

                windowDbName.SetLabel(UIResources.lblDatabaseName + ":");

                // Any response other than OK abandons creation without touching the data source.
                if (windowDbName.Run() != (int)ResponseType.Ok)
                {
                    windowDbName.Destroy();
                    return;
                }

                this.txtDatabase.Text = windowDbName.ChosenName;
                databaseName = windowDbName.ChosenName;

                windowDbName.Destroy();
            }

            var createDatabaseSettings = new CreateDatabaseSettings();
            CreateDatabaseWindow window = new CreateDatabaseWindow(createDatabaseSettings);

            if (window.Run() == (int)ResponseType.Cancel)
            {
                window.Destroy();
                return;
            }

            window.Destroy();

            // The check uses the running platform's invalid file-name characters, while the
            // message always shows the fixed list below.
            if (!string.IsNullOrEmpty(databaseName) &&
                databaseName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                var invalidFileNameCharacters = "<, >, :, \", /, \\, |, ?, *";
                UIService.ShowValidationMessage(string.Format(MsgResources.DatabaseNameContainsInvalidCharactersX, invalidFileNameCharacters));
                return;
            }

            // A second clone keeps Database empty for CREATE, so the creation statement connects
            // at server level.
            var newDataSource = (SQLServerConnectionDataSource)this.dataSource.Clone();
            newDataSource.Database = string.Empty;

            try
            {
                // The existence check uses the server-level connection string built from the first
                // clone.
                if (SqlClientUtils.DatabaseExists(databaseName, sqlServerConnectionString))
                {
                    UIService.ShowValidationMessage(MsgResources.DatabaseAlreadyExists);
                    return;
                }

                // For an Azure source the method stops here without creating anything and without
                // a message.
                if (dataSource.SqlAzure)
                {
                    return;
                }

                SqlClientUtils.CreateDatabase(databaseName, newDataSource.SqlServerConnectionString);

                // Creation is followed by a one-second pause before the new database is targeted.
                System.Threading.Thread.Sleep(1000);

                // Only now does the clone point at the new database, so the init script and
                // upgrade run inside it.
                newDataSource.Database = databaseName;
                SqlClientUtils.ExecuteNonQuery(newDataSource.Upgrader.DBScriptInit, newDataSource.SqlServerConnectionString);
                // SilentUpdate is set on the clone before Upgrade runs.
                newDataSource.SilentUpdate = true;
                // Creation settings are applied and the success message shown only when the
                // upgrade reports success; a false result ends silently.
                if (newDataSource.Upgrader.Upgrade(true))
                {
                    newDataSource.ApplyCreateDatabaseSettings(createDatabaseSettings, newDataSource.SqlServerConnectionString);
                    // Commits the form, including any name chosen in the prompt, into the data
                    // source being edited.
                    this.CommitIntoDataSource();
                    UIService.ShowMessage(MsgResources.DatabaseCreationSuccessful);
                }
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                UIService.ShowValidationMessage(MsgResources.UnableToCreateDatabaseCrLfCrLf + exception.Message);
            }
        }

        private void OnCustomLogin(object sender, EventArgs args)
        {
            popCustomLogin.Translate();
            popCustomLogin.Show();
        }

        private void OnCustomCancel(object sender, EventArgs args)
        {
            popCustomLogin.Hide();
        }

        /// <summary>
        /// Confirming the popover switches to database login; the typed custom credentials reach
        /// the data source on the next commit.
        /// </summary>
        private void OnCustomLoginDone(object sender, EventArgs args)
        {
            this.popCustomLogin.Hide();
            this.useDBLogin = true;
        }

        /// <summary>
        /// Tests the database with the data source's current connection string, without committing
        /// the form first, so edits since the last commit are not used.
        /// </summary>
        private void OnEmailSchema(object sender, EventArgs args)
        {
            Exception exception;

            using (new WaitCursor())
            {
                exception = SQLServerConnectionDataSource.TestDatabaseConnection(this.dataSource.SqlServerConnectionString);

                // A user-cancelled connection returns silently; returning inside the using block
                // still disposes the wait cursor.
                if (exception.IsException<UserCancelConnectionException>())
                {
                    return;
                }
            }

            if (exception != null)
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + exception.Message);
                return;
            }

            this.dataSource.SendSchemaToSupport();
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            string generatedPassword = UIManager.ShowPasswordGenerator(true, null);
            // An empty or null result from the generator keeps the current password.
            this.txtPassword.Text = string.IsNullOrEmpty(generatedPassword) ? this.txtPassword.Text : generatedPassword;
        }

        /// <summary>
        /// Brings an existing database up to date: it tests the server, checks the database exists
        /// unless the source is Azure, then runs the init script and the upgrade against the full
        /// connection string.
        /// </summary>
        private void OnUpdateDatabase(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            var sqlServerConnectionDataSource = this.dataSource.Clone() as SQLServerConnectionDataSource;
            sqlServerConnectionDataSource.Database = string.Empty;
            sqlServerConnectionDataSource.ConnectionPassword = this.txtPassword.Text.ToSecureString();

            string sqlServerConnectionString = sqlServerConnectionDataSource.SqlServerConnectionString;
            string errorMessage = sqlServerConnectionDataSource.TestConnection(sqlServerConnectionString);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + errorMessage);
                return;
            }

            try
            {
                if (!dataSource.SqlAzure)
                {
                    if (!SqlClientUtils.DatabaseExists(this.dataSource.Database, sqlServerConnectionString))
                    {
                        UIService.ShowValidationMessage(MsgResources.TheDatabaseDoesNotExist);
                        return;
                    }
                }

                // Unlike creation, this runs on the edited data source itself, so the connection
                // string includes the configured database.
                SqlClientUtils.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, this.dataSource.SqlServerConnectionString);
                if (this.dataSource.Upgrader.Upgrade(true))
                {
                    UIService.ShowMessage(MsgResources.DatabaseUpdateSuccessful);
                }
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                UIService.ShowValidationMessage(MsgResources.UnableToUpdateDatabaseCrLfCrLf + exception.Message);
            }
        }

        /// <summary>
        /// Commits first so the full upgrade script shown in the log viewer matches the values on
        /// screen.
        /// </summary>
        private void OnViewScript(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            UIManager.ShowLogFile(this.dataSource.Upgrader.DBScriptFullUpgrade, string.Empty, false, false);
        }

        /// <summary>
        /// Tests with the full connection string including the database; OnTestServer instead tests
        /// only the server through a clone with Database cleared.
        /// </summary>
        private void OnTestDataBase(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            Exception exception = SQLServerConnectionDataSource.TestDatabaseConnection(this.dataSource.SqlServerConnectionString);
            if (exception == null)
            {
                UIService.ShowMessage(MsgResources.ConnectionToTheDatabaseSuccessful);
                return;
            }

            if (exception.IsException<UserCancelConnectionException>())
            {
                return;
            }

            UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + exception.Message);
        }

        private void OnTestServer(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            var sqlServerConnectionDataSource = this.dataSource.Clone() as SQLServerConnectionDataSource;
            sqlServerConnectionDataSource.Database = string.Empty;
            sqlServerConnectionDataSource.ConnectionPassword = this.txtPassword.Text.ToSecureString();

            string sqlServerConnectionString = sqlServerConnectionDataSource.SqlServerConnectionString;
            string errorMessage = sqlServerConnectionDataSource.TestConnection(sqlServerConnectionString);
            if (string.IsNullOrEmpty(errorMessage))
            {
                UIService.ShowMessage(MsgResources.ConnectionSuccessful);
            }
            else
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + errorMessage);
            }
        }

        private void OnTwoFactor(object sender, EventArgs args)
        {
            // The window's Info is taken whatever the dialog's response, then the button label is
            // refreshed to match.
            TwoFactorConfigurationWindow window = new TwoFactorConfigurationWindow(this.dataSource, this.twoFactorInfo);
            window.Run();

            this.twoFactorInfo = window.Info;

            window.Destroy();

            this.SetTwoFactorButtonLabel();
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            // The cast passes the data source on as its base connection type.
            ActionService.DiagnoseOfflineCache((BaseConnectionDataSource)this.dataSource);
        }

        /// <summary>
        /// Keeps loginMode, the data source's LoginMode and both database-login flags in step with
        /// the combo. Only Customize Login shows the custom-login button and sets useDBLogin to
        /// true; every other mode resets it to false.
        /// </summary>
        private void OnLoginModeChanged(object sender, EventArgs args)
        {
            if (cbLogin.GetActiveIter(out TreeIter iter))
            {
                loginMode = (SqlServerLoginMode)this.cbLogin.Model.GetValue(iter, 1);
                this.dataSource.LoginMode = loginMode;
                this.butCustomLogin.Visible = loginMode == SqlServerLoginMode.CustomizeLogin;
                this.useDBLogin = this.dataSource.UseDBLogin = loginMode == SqlServerLoginMode.CustomizeLogin;
            }
        }

        /// <summary>
        /// When the password is asked every time, the password entry and generator are disabled and
        /// the editable-user-name option becomes available; otherwise the reverse.
        /// </summary>
        private void OnAskPasswordToggle(object sender, EventArgs args)
        {
            this.butPasswordGen.Sensitive = this.txtPassword.Sensitive = !this.chkAlwaysAskPassword.Active;
            this.chkUserNameEditable.Sensitive = this.chkAlwaysAskPassword.Active;
        }

        /// <summary>
        /// Recomputes button enabling from the typed values. In Customize Login mode a custom user
        /// name is also required. For example, with host "srv", user "sa", a password and an empty
        /// database, both test buttons are enabled but the database-upgrade widgets stay disabled,
        /// since they additionally need a database name.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs args)
        {
            foreach (var widget in sgDatabaseUpgrade.Widgets)
            {
                widget.Sensitive =
                    (((loginMode == SqlServerLoginMode.CustomizeLogin) && !string.IsNullOrEmpty(this.txtCustomUsername.Text)) ||
                     (loginMode != SqlServerLoginMode.CustomizeLogin)) &&
                    !string.IsNullOrEmpty(this.txtHost.Text) &&
                    !string.IsNullOrEmpty(this.txtUsername.Text) &&
                    !string.IsNullOrEmpty(this.txtPassword.Text) &&
                    !string.IsNullOrEmpty(this.txtDatabase.Text);
            }


            this.butTestServer.Sensitive = this.butTestServer2.Sensitive =
                ((loginMode == SqlServerLoginMode.CustomizeLogin) && !string.IsNullOrEmpty(this.txtCustomUsername.Text) ||
                 (loginMode != SqlServerLoginMode.CustomizeLogin)) &&
                !string.IsNullOrEmpty(this.txtHost.Text) &&
                !string.IsNullOrEmpty(this.txtUsername.Text) &&
                !string.IsNullOrEmpty(this.txtPassword.Text);
        }

        /// <summary>
        /// Tests with the data source's own connection string, including the database, then runs
        /// basic validation, which shows its own success message.
        /// </summary>
        private void OnValidateDatabase(object sender, EventArgs args)
        {
            this.CommitIntoDataSource();

            string sqlServerConnectionString = this.dataSource.SqlServerConnectionString;
            string errorMessage = this.dataSource.TestConnection(sqlServerConnectionString);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + errorMessage);
                return;
            }

            this.ValidateDatabase(this.dataSource, UIResources.lblDatabase.ToLower());
        }

        /// <summary>
        /// Wraps the data source's validation in a wait indicator that the finally block always
        /// hides. A false result from validation returns false with no message here; silent
        /// suppresses only the success message, and exceptions are logged, shown and turned into
        /// false.
        /// </summary>
        private bool ValidateDatabase(DatabaseConnectionDataSource datasource, string databaseOrSchema, bool silent = false, bool showUpgrade = false)
        {
            UIService.ShowWaitProgress(string.Format(MsgResources.ValidatingX, databaseOrSchema));

            try
            {
                if (!datasource.ValidateDatabase(null, this.Window.ToIWindow(), showUpgrade))
                {
                    return false;
                }

                if (!silent)
                {
                    UIService.ShowMessage(string.Format(MsgResources.XPassedBasicValidation, databaseOrSchema));
                }

                return true;
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                UIService.ShowValidationMessage(string.Format(MsgResources.UnableToUpdateXCrLfCrLf, databaseOrSchema) + exception.Message);
                return false;
            }
            finally
            {
                UIService.HideWaitProgress();
            }
        }
    }
}
