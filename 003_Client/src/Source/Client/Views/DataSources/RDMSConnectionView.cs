/*
 * A settings view for an RDMS connection data source, built from a builder definition, with a
 * PrivateVaultDataSourceView inserted as a notebook page. The constructor fills the widgets from
 * the data source and the enum combos. Save validates the input, sets the offline mode, and clears
 * the offline cache when the server or user changes. It then copies the widget values into the
 * data source and lets the private vault view write its part. The event handlers adjust which
 * widgets are enabled, open the host URL, and test a login on a clone of the data source.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Gtk;
using Client.Helpers;
using JetBrains.Annotations;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Client.Views.DataSources
{
	[UsedImplicitly]
	public class RDMSConnectionView : BaseDataSourceView
	{
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly ComboBox cbHost;
		[Builder.Object] private readonly ComboBox cbUsername;
		[Builder.Object] private readonly CheckButton ckbOffice365;
		[Builder.Object] private readonly CheckButton ckbUsername;
		[Builder.Object] private readonly CheckButton ckbPassword;
		[Builder.Object] private readonly ComboBox cbCachingMode;
		[Builder.Object] private readonly ComboBox cbPingOnlineMethod;
		[Builder.Object] private readonly ComboBox cbRemoteToolsAccessMode;
		[Builder.Object] private readonly CheckButton ckbPromptOfflineMode;
		[Builder.Object] private readonly CheckButton ckbAutoOffline;

		[Builder.Object] private readonly ListStore cachingModeStore;
		[Builder.Object] private readonly ListStore pingOnlineMethodStore;
		[Builder.Object] private readonly ListStore hostStore;
		[Builder.Object] private readonly ListStore remoteToolsAccessModeStore;
		[Builder.Object] private readonly ListStore usernameStore;

		[Builder.Object] private readonly Notebook notebook;
		private readonly PrivateVaultDataSourceView privateVaultView;

		/// <summary>
		/// Set only when the constructor receives an RDMSConnectionDataSource, and null otherwise.
		/// </summary>
		private readonly RDMSConnectionDataSource dataSource;

		public RDMSConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
			: this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.RDMSConnectionView"))
		{
		}

		private RDMSConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
			: base(builder.GetObject("MainView").Handle)
		{
			builder.Autoconnect(this);

			this.dataSource = dataSource as RDMSConnectionDataSource;

			// For any other data source type, construction stops here, so the vault page,
			// translation and widget values are never set up.
			if (this.dataSource == null)
			{
				return;
			}

			this.privateVaultView = new PrivateVaultDataSourceView(this.dataSource);
			// Index 1 makes the private vault view the second notebook page.
			this.notebook.InsertPage(this.privateVaultView, new Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 1);

			BuilderHelper.Translate(this);

			if (isReadOnly)
			{
				BuilderHelper.SetReadOnly(this);
			}

			// A blank server is replaced with the default at once, on the data source itself,
			// before any save.
			if (string.IsNullOrWhiteSpace(this.dataSource.Server))
			{
				this.dataSource.Server = RDMSConnectionDataSource.DefaultServerName;
			}

			this.txtName.Text = this.dataSource.Name;
			this.txtPassword.Text = this.dataSource.Password;
			this.cbHost.Entry.Text = this.dataSource.Server;
			this.cbUsername.Entry.Text = this.dataSource.UserName;
			this.ckbOffice365.Active = this.dataSource.UseAzureADAuthentication;
			this.ckbUsername.Active = this.dataSource.PromptForUserName;
			this.ckbPassword.Active = this.dataSource.PromptForPassword;
			this.ckbPromptOfflineMode.Active = this.dataSource.PromptForOfflineMode;
			this.ckbAutoOffline.Active = this.dataSource.AutoGoOffline;

			foreach (string username in AvailableUserNames)
			{
				this.usernameStore.AppendValues(username);
			}

			EnumHelper.PopulateLocalized(this.cbCachingMode,
				value => value == this.dataSource.SessionCachingType,
				SessionCachingType.Legacy);

			EnumHelper.PopulateLocalized(this.cbPingOnlineMethod,
				value => value == this.dataSource.PingOnlineMethod,
				PingOnlineMethod.ONLINECAPABILITY, PingOnlineMethod.SERVERVERSION);

			EnumHelper.PopulateLocalized(this.cbRemoteToolsAccessMode,
				value => value == this.dataSource.RemoteCommandMode,
				RemoteCommandMode.OFFSET, RemoteCommandMode.ON);
		}

		/// <summary>
		/// Entries offered in the username combo, holding only the "%username%" text.
		/// </summary>
		private string[] AvailableUserNames => new[] { "%username%" };

		/// <summary>
		/// Falls back to the stored caching type when no combo item is active.
		/// </summary>
		private SessionCachingType CurrentCachingMode
		{
			get
			{
				TreeIter iter;
				if (this.cbCachingMode.GetActiveIter(out iter))
				{
					return (SessionCachingType)this.cachingModeStore.GetValue(iter, 1);
				}

				return this.dataSource.SessionCachingType;
			}
		}

		/// <summary>
		/// Falls back to the stored ping method when no combo item is active.
		/// </summary>
		private PingOnlineMethod CurrentPingMethod
		{
			get
			{
				TreeIter iter;
				if (this.cbPingOnlineMethod.GetActiveIter(out iter))
				{
					return (PingOnlineMethod)this.pingOnlineMethodStore.GetValue(iter, 1);
				}

				return this.dataSource.PingOnlineMethod;
			}
		}

		public override bool Save()
		{
			if (ValidateDataSource() == false)
			{
				return false;
			}

			//Note: It's important we set OfflineMode before PromptForOfflineMode
			this.dataSource.OfflineMode = CurrentCachingMode == SessionCachingType.NoCaching ? OfflineMode.None : OfflineMode.Sessions | OfflineMode.Session | OfflineMode.Vault;

			// This check must run before Server and UserName are overwritten below, since it
			// compares them with the widget text. By now OfflineMode holds the new value while
			// SessionCachingType still holds the old one.
			if (IsOfflineCacheDirty())
			{
				OfflineManager.ClearCache(this.dataSource, null);
			}

			this.dataSource.Name = this.txtName.Text;
			this.dataSource.Password = this.txtPassword.Text;
			this.dataSource.Server = this.cbHost.Entry.Text;
			this.dataSource.UserName = this.cbUsername.Entry.Text;
			this.dataSource.UseAzureADAuthentication = this.ckbOffice365.Active;
			this.dataSource.PromptForUserName = this.ckbUsername.Active;
			this.dataSource.PromptForPassword = this.ckbPassword.Active;
			this.dataSource.PromptForOfflineMode = this.ckbPromptOfflineMode.Active;
			this.dataSource.AutoGoOffline = this.ckbAutoOffline.Active;

			TreeIter iter;
			// A false return from here on leaves the fields assigned above already written to the
			// data source.
			if (this.cbCachingMode.GetActiveIter(out iter) == false)
			{
				return false;
			}
			this.dataSource.SessionCachingType = (SessionCachingType)this.cachingModeStore.GetValue(iter, 1);

			if (this.cbPingOnlineMethod.GetActiveIter(out iter) == false)
			{
				return false;
			}
			this.dataSource.PingOnlineMethod = (PingOnlineMethod)this.pingOnlineMethodStore.GetValue(iter, 1);

			if (this.cbRemoteToolsAccessMode.GetActiveIter(out iter) == false)
			{
				return false;
			}
			this.dataSource.RemoteCommandMode = (RemoteCommandMode)this.remoteToolsAccessModeStore.GetValue(iter, 1);

			// When the password is prompted for, any typed password is dropped, not stored.
			if (this.dataSource.PromptForPassword)
			{
				this.dataSource.Password = string.Empty;
			}

			// The private vault settings are written into the same data source, and Save fails
			// when no vault connection type is selected.
			if (!this.privateVaultView.SaveDataSource(this.dataSource))
			{
				return false;
			}

			return true;
		}

		#region Events

		/// <summary>
		/// With Office 365 checked, both prompt checkboxes and the password entry are disabled.
		/// With the username prompt checked, the username combo, the password entry and the
		/// password checkbox are disabled. With only the password prompt checked, just the password
		/// entry is disabled.
		/// </summary>
		private void OnGeneralTabCheckButtonToggle(object sender, EventArgs args)
		{
			this.cbUsername.Sensitive = !this.ckbUsername.Active;
			this.ckbUsername.Sensitive = !this.ckbOffice365.Active;
			this.txtPassword.Sensitive = !this.ckbOffice365.Active && !this.ckbUsername.Active && !this.ckbPassword.Active;
			this.ckbPassword.Sensitive = !this.ckbOffice365.Active && !this.ckbUsername.Active;
		}

		private void OnHostBrowse(object sender, EventArgs args)
		{
			WebBrowserService.OpenBrowser(this.cbHost.Entry.Text);
		}

		private void OnCachingModeChange(object sender, EventArgs args)
		{
			// Asking about offline mode only makes sense when caching is Enabled.
			this.ckbPromptOfflineMode.Sensitive = CurrentCachingMode == SessionCachingType.Enabled;
		}

		private void OnTestConnection(object sender, EventArgs args)
		{
			// Save copies the current widget values into the data source before the clone below,
			// and its result is ignored here. Validation is then repeated, so invalid input shows
			// its message and the test stops.
			this.Save();

			if (ValidateDataSource())
			{
				try
				{
					// Make sure there is no side effect on the actual connection instance
					RDMSConnectionDataSource testingConn = (RDMSConnectionDataSource) this.dataSource.Clone();
					testingConn.TestLoginMode = true;

					// The result is read from LoggedOn after TouchProxy. A login exception ends
					// the test with no message from this handler, while any other exception shows
					// its message.
					testingConn.Client.TouchProxy();

					if (testingConn.LoggedOn)
					{
						UIManager.ShowMessage(MsgResources.ConnectionSuccessful);
					}
					else
					{
						UIManager.ShowErrorMessage(MsgResources.ConnectionFailed, null, null);
					}
				}
				catch (RDMSLoginException)
				{
				}
				catch (System.Exception ex)
				{
					UIManager.ShowErrorMessage(ex.Message, null, null);
				}
			}
		}

		/// <summary>
		/// Returns true when the host or username typed differs from the stored value. The only
		/// exception is when the old caching type is NoCaching and the new OfflineMode is None,
		/// meaning caching was off both before and after.
		/// </summary>
		private bool IsOfflineCacheDirty()
		{
			//Cache was untouched
			if(dataSource.SessionCachingType == SessionCachingType.NoCaching && dataSource.OfflineMode == OfflineMode.None)
			{
				return false;
			}

			return this.cbHost.Entry.Text != this.dataSource.Server || this.cbUsername.Entry.Text != this.dataSource.UserName;
		}


		/// <summary>
		/// Checks the name, then that a host is present, then that it is a valid web URL. Only the
		/// first failure is reported, and it returns false.
		/// </summary>
		private bool ValidateDataSource()
		{
			if (string.IsNullOrWhiteSpace(this.txtName.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
				return false;
			}

			if (string.IsNullOrWhiteSpace(this.cbHost.Entry.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.TheServerUrlIsRequired);
				return false;
			}

			if (ValidationHelper.IsValidWebUrl(this.cbHost.Entry.Text) == false)
			{
				UIManager.ShowValidationMessage(MsgResources.TheServerUrlIsInvalid);
				return false;
			}

			return true;
		}


		#endregion
	}
}
