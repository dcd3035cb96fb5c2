/*
 * A GTK settings view that edits an SQLite connection data source. The constructor loads the
 * widgets from a builder layout, adds a backup tab and copies the data source's values into the
 * widgets. Save writes them back, checks the name and database path, and hands the backup settings
 * to the backup tab. Two-factor info and advanced parameters live in fields rather than widgets;
 * modal windows edit them, and they reach the data source only on Save. Other handlers browse for
 * the database file, set a password, open a diagnostics view and run VACUUM on the file.
 */
using System;
using System.IO;
using Client.Helpers;
using Client.Windows;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Views.DataSources {
	public class SQLiteConnectionView : BaseDataSourceView {
		#region Gtk Builder Fields

		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Entry txtDatabase;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly CheckButton ckbAlwaysAskPassword;
		[Builder.Object] private readonly SpinButton sbAutoRefresh;
		[Builder.Object] private readonly SpinButton sbCommandTimeout;
		[Builder.Object] private readonly Image imgManagePassword;
		[Builder.Object] private readonly CheckButton ckbDisableRevealPassword;
		[Builder.Object] private readonly CheckButton ckbDisableCaching;
		[Builder.Object] private readonly Button butTwoFactor;
		[Builder.Object] private readonly Notebook notebook;

		#endregion

		/// <summary>
		/// Created only when the data source is an SQLite one; Save relies on it to validate and
		/// store backup settings.
		/// </summary>
		private readonly BackupDataSourceView backupView;
		private readonly SQLiteConnectionDataSource dataSource;
		private bool backupConfirmed;
		private TwoFactorInfo twoFactorInfo;
		/// <summary>
		/// Raw advanced-settings string, edited only through the advanced settings window and
		/// written back on Save.
		/// </summary>
		private string advancedParameters;

		public SQLiteConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
			: this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.SQLiteConnectionView")) {
		}

		/// <summary>
		/// Setting names offered by the advanced settings window.
		/// </summary>
		private readonly string[] availableSettings = new[] { "UseUTF16Encoding", "Legacy Format", "Pooling", "Max Pool Size", "Read Only", "DateTimeFormat", "BinaryGUID", "Cache Size", "Page Size", "Enlist", "FailIfMissing", "Max Page Count", "Journal Mode", "Synchronous" };
		private SQLiteConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetObject("MainView").Handle) {
			// Fills the Builder.Object fields from the layout, so it must run before any widget is
			// touched.
			builder.Autoconnect(this);

			this.dataSource = dataSource as SQLiteConnectionDataSource;

			// Any other data source type leaves the widgets at their layout defaults.
			if (this.dataSource == null) {
				return;
			}

			this.backupView = new BackupDataSourceView(this.dataSource);

			// Inserted at index 1, so the backup tab is the second page; Save switches to page 1
			// when backup validation fails.
			this.notebook.InsertPage(this.backupView, new Label(){Text = "[Backup]", Name = "gbBackup"}, 1);

			BuilderHelper.Translate(this);

			if (isReadOnly) {
				BuilderHelper.SetReadOnly(this);
			}

			// Works on a clone so the two-factor window never changes the data source before Save.
			this.twoFactorInfo = this.dataSource.TwoFactorInfo.Clone();

			this.imgManagePassword.Pixbuf = ImageResources.RibbonEditSmall;
			this.txtName.Text = this.dataSource.Name;
			this.txtDatabase.Text = this.dataSource.Database;
			this.txtPassword.Text = this.dataSource.Password;
			this.ckbAlwaysAskPassword.Active = this.dataSource.AlwaysAskForPassword;
			this.sbAutoRefresh.Value = this.dataSource.AutoRefreshInterval;
			this.sbCommandTimeout.Value = this.dataSource.CommandTimeout;
			this.advancedParameters = this.dataSource.AdvancedParameters;
			this.ckbDisableRevealPassword.Active = this.dataSource.DisableRevealPassword;
			// The box is checked only for Disabled; any other caching type shows unchecked, and
			// Save then writes Enabled.
			this.ckbDisableCaching.Active = this.dataSource.SessionCachingType == SessionCachingType.Disabled;
			this.backupConfirmed = this.dataSource.BackupConfirmed;

			this.SetTwoFactorButtonLabel();

			// Runs after txtName was filled, so the entry still shows the empty name and Save
			// overwrites this fallback with it.
			if (string.IsNullOrEmpty(this.dataSource.Name)) {
				this.dataSource.Name = this.dataSource.ID.ToString();
			}
		}

		/// <summary>
		/// Copies every value before validating, so the data source holds the edits even when false
		/// is returned.
		/// </summary>
		public override bool Save() {
			this.dataSource.Name = this.txtName.Text;
			this.dataSource.Database = this.txtDatabase.Text;
			this.dataSource.Password = this.txtPassword.Text;
			this.dataSource.AlwaysAskForPassword = this.ckbAlwaysAskPassword.Active;
			this.dataSource.AutoRefreshInterval = this.sbAutoRefresh.ValueAsInt;
			this.dataSource.CommandTimeout = this.sbCommandTimeout.ValueAsInt;
			this.dataSource.AdvancedParameters = this.advancedParameters;
			this.dataSource.DisableRevealPassword = this.ckbDisableRevealPassword.Active;
			this.dataSource.SessionCachingType = this.ckbDisableCaching.Active ? SessionCachingType.Disabled : SessionCachingType.Enabled;
			this.dataSource.TwoFactorInfo = this.twoFactorInfo;

			if (string.IsNullOrWhiteSpace(this.dataSource.Name)) {
				UIManager.ShowValidationMessage(MsgResources.DatabaseNameIsRequired);
				return false;
			}

			if (string.IsNullOrWhiteSpace(this.dataSource.Database)) {
				UIManager.ShowValidationMessage(MsgResources.TheDatabaseFilenameIsRequired);
				return false;
			}

			// Backup validation runs last; on failure the backup tab is brought to the front.
			if (!this.backupView.SaveDataSource(this.dataSource)) {
				notebook.Page = 1;
				return false;
			}

			return true;
		}

		private void SetTwoFactorButtonLabel() {
			// Any type other than the three listed gets the "None" label.
			switch (this.twoFactorInfo.AuthenticationType) {
				case TwoFactorAuthenticationType.GoogleAuthenticator:
					this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator", LocalizationManager.UICulture);
					break;
				case TwoFactorAuthenticationType.YubiKey:
					this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey", LocalizationManager.UICulture);
					break;
				case TwoFactorAuthenticationType.Duo:
					this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo", LocalizationManager.UICulture);
					break;

				default:
					this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None", LocalizationManager.UICulture);
					break;
			}
		}

		private void OnBrowseDatabase(object sender, EventArgs args) {
			// Default name appended when the user picks a folder and no usable file name comes
			// from the current path.
			var fileName = "Connections.db";

			var dbFileName = dataSource.Database;
			// For "/home/u/data/my.db" the last slash is at 12, giving 13 and the name "my.db";
			// with no slash, -1 + 1 = 0 takes the whole string. Reads the saved path, not the text
			// box.
			var indexOfLastSlash = dbFileName.LastIndexOf("/", StringComparison.Ordinal) + 1;
			try {
				// GetAttributes throws for a missing path; the empty catch then keeps the default
				// name.
				var isDir = (File.GetAttributes(dbFileName) & FileAttributes.Directory) == FileAttributes.Directory;

				if (!isDir && indexOfLastSlash < dbFileName.Length) {
					fileName = dbFileName.Substring(indexOfLastSlash);
				}
			} catch {
				//ignore
			}

			var filter = new FileFilter();

			var fileChooser = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept) {
				Filter = filter
			};

			// The dialog always opens in the user profile folder, whatever the current path is.
			fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			fileChooser.Filter.AddPattern("*.db");

			if (fileChooser.Run() == (int)ResponseType.Accept) {
				var fileToAffect = fileChooser.Filename;
				var isDir = (File.GetAttributes(fileToAffect) & FileAttributes.Directory) == FileAttributes.Directory;

				// Choosing a folder yields that folder joined with the remembered file name.
				if (isDir) {
					fileToAffect = System.IO.Path.Combine(fileToAffect, fileName);
				}

				this.txtDatabase.Text = fileToAffect;
			}

			// The dialog is destroyed whatever the response.
			fileChooser.Destroy();
		}

		private void OnManagePassword(object sender, EventArgs args) {
			ManagePasswordWindow window = new ManagePasswordWindow();

			if (window.Run() == (int)ResponseType.Ok) {
				this.txtPassword.Text = window.Password;
			}

			window.Destroy();
		}

		private void OnTwoFactor(object sender, EventArgs args) {
			var window = new TwoFactorConfigurationWindow(this.dataSource, this.twoFactorInfo);
			// The returned Info is taken whatever the window's response, and the label is
			// refreshed to match.
			window.Run();
			this.twoFactorInfo = window.Info;
			window.Destroy();
			this.SetTwoFactorButtonLabel();
		}

		private void OnManageDatabase(object sender, EventArgs args) {
			UIManager.ShowDiagnoseSQLiteOfflineCache(dataSource, false);
		}

		private void OnVacuum(object sender, EventArgs args) {
			// Environment variables in the stored path are expanded before the existence check and
			// size reads.
			string fileName = Environment.ExpandEnvironmentVariables(dataSource.Database);
			if (!File.Exists(fileName)) {
				return;
			}

			// Size in decimal megabytes: 5,500,000 bytes gives 5.5.
			var fileBefore = FileUtils.GetFileSize(fileName) / 1000000d;

			UIService.ShowWaitProgress(MsgResources.ProcessingFile, () => {
				try {
					// If the file drops from 5.5 to 4.0, the message reports 4.0 MB and a
					// reduction of 1.5 MB.
					SQLiteHelper.ExecuteNonQuery(this.dataSource.ConnectionString, "VACUUM;", false);
					var afterDouble = (FileUtils.GetFileSize(fileName) / 1000000d);
					UIManager.ShowErrorMessage(String.Format(MsgResources.TheFileCompressionVacuumOperationWasSuccessfulCurrentFileSizeIsXMBReductionOfYMB, afterDouble, (fileBefore - afterDouble)));
				} catch (UserCancelConnectionException) {
				} catch (Exception ex) {
					// Other failures are logged, reported with the application name, then rethrown
					// to the progress runner; a user cancel is ignored.
					LogManager.LogSilentError(ex);
					UIManager.ShowErrorMessage(String.Format(MsgResources.VacuumOperationFailedContactXSupport, ApplicationManager.Descriptor.ApplicationName));
					throw;
				}
			});
		}

		private void OnAdvancedSettings(object sender, EventArgs args) {
			// The window gets the setting names and the current string; only an OK response
			// replaces the stored parameters.
			DatabaseAdvancedSettingsWindow window = new DatabaseAdvancedSettingsWindow(availableSettings) {
				AdvancedSettings = this.advancedParameters
			};

			if (window.Run() == (int)ResponseType.Ok) {
				this.advancedParameters = window.AdvancedSettings;
			}

			window.Destroy();
		}
	}
}
