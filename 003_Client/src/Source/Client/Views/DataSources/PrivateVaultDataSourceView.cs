/*
 * A GTK grid for editing the private vault settings of a connection data source. The constructor
 * loads the widgets from a builder definition and fills them from the data source. SaveDataSource
 * writes the widget values back into a data source when the owning view saves. The event handlers
 * show or hide the file widgets, enable or disable the master key entry, and fill the filename
 * from a chosen online drive.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.DataSources
{
	public class PrivateVaultDataSourceView : Grid
	{
		[Builder.Object] private readonly Entry txtFilename;
		[Builder.Object] private readonly Entry txtMasterKey;
		[Builder.Object] private readonly CheckButton ckbAlwaysAskMasterKey;
		[Builder.Object] private readonly ComboBox cbConnectionType;

		/// <summary>
		/// Backing store of cbConnectionType, where column 1 holds the PrivateVaultConnectionType
		/// value that is read back by cast.
		/// </summary>
		[Builder.Object] private readonly ListStore connectionTypeStore;

		/// <summary>
		/// Holds the widgets that apply only to the FILE connection type, so OnConnectionTypeChange
		/// can show or hide them together.
		/// </summary>
		[Builder.Object] private readonly SizeGroup sgConnectionType;

		/// <summary>
		/// Supplies the initial widget values, and is the fallback for CurrentConnectionType when
		/// no combo item is active.
		/// </summary>
		private readonly BaseConnectionDataSource dataSource;

		public PrivateVaultDataSourceView(BaseConnectionDataSource dataSource)
			: this(dataSource, BuilderHelper.CreateBuilder("Views.DataSources.PrivateVaultDataSourceView"))
		{
		}

		private PrivateVaultDataSourceView(BaseConnectionDataSource dataSource, Builder builder)
			: base(builder.GetObject("PrivateVaultDataSourceView").Handle)
		{
			// Autoconnect binds the [Builder.Object] fields and signal handlers, so it must run
			// before any of those fields are read below.
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);

			this.dataSource = dataSource;

			this.txtFilename.Text = this.dataSource.PrivateVaultFileName;
			this.txtMasterKey.Text = this.dataSource.PrivateVaultMasterKeyPassword;
			this.ckbAlwaysAskMasterKey.Active = this.dataSource.PrivateVaultPromptForMasterKeyPassword;

			EnumHelper.PopulateLocalized<PrivateVaultConnectionType>(this.cbConnectionType,
				value => value == this.dataSource.PrivateVaultConnectionType);
		}

		private PrivateVaultConnectionType CurrentConnectionType
		{
			get
			{
				TreeIter iter;
				// With no active item, the data source's stored type is returned, not a default.
				if (this.cbConnectionType.GetActiveIter(out iter))
				{
					return (PrivateVaultConnectionType)this.connectionTypeStore.GetValue(iter, 1);
				}

				return this.dataSource.PrivateVaultConnectionType;
			}
		}

		/// <summary>
		/// Writes into the data source passed in, which may differ from the one shown at
		/// construction. It returns false and changes nothing when no connection type is selected.
		/// </summary>
		public bool SaveDataSource(BaseConnectionDataSource dataSource)
		{
			TreeIter iter;
			if (this.cbConnectionType.GetActiveIter(out iter) == false)
			{
				return false;
			}

			dataSource.PrivateVaultConnectionType = (PrivateVaultConnectionType)this.connectionTypeStore.GetValue(iter, 1);

			if (dataSource.PrivateVaultConnectionType == PrivateVaultConnectionType.FILE)
			{
				dataSource.PrivateVaultFileName = this.txtFilename.Text;
				dataSource.PrivateVaultPromptForMasterKeyPassword = this.ckbAlwaysAskMasterKey.Active;
				// When the key is prompted for each time, the stored key is blanked so none is
				// kept.
				dataSource.PrivateVaultMasterKeyPassword = dataSource.PrivateVaultPromptForMasterKeyPassword ? string.Empty : this.txtMasterKey.Text;
			}
			else
			{
				// For non-FILE types only the filename is cleared, and the master key and prompt
				// flag keep their old values.
				dataSource.PrivateVaultFileName = string.Empty;
			}

			return true;
		}

		#region Events

		private void OnFilenameBrowse(object sender, EventArgs args)
		{
			// Login is tried only when not already logged in, and the handler returns if that
			// login fails.
			if (!RDMOManager.IsLogged && RDMOManager.Login(false, false) == false)
			{
				return;
			}

			RDMODriveDataSourceInfo[] ds = RDMOManager.WebProxy.GetDriveDataSources();

			List<string> onlineDatasourceInfo = new List<string>();
			// A null result still opens the selector, with an empty list.
			if (ds != null)
			{
				foreach (RDMODriveDataSourceInfo driveDataSourceInfo in ds)
				{
					string str = HttpUtility.UrlDecode(driveDataSourceInfo.Name);
					onlineDatasourceInfo.Add(str);
				}
			}
			var onlineDataSourceSelectorWindow = new OnlineDriveSelectorWindow(onlineDatasourceInfo.ToArray());

			try
			{
				if ((ResponseType)onlineDataSourceSelectorWindow.Run() == ResponseType.Accept)
				{
					// Adds ".dod" unless it is already present, compared ignoring case: "Team"
					// becomes "Team.dod", while "Team.DOD" is kept as is.
					this.txtFilename.Text = onlineDataSourceSelectorWindow.DataSourceInfoName + (onlineDataSourceSelectorWindow.DataSourceInfoName.EndsWith(".dod", System.StringComparison.CurrentCultureIgnoreCase) ? string.Empty : ".dod");
				}
			}
			finally
			{
				// Destroying the dialog in finally releases it even when Run throws.
				onlineDataSourceSelectorWindow.Destroy();
			}
		}

		private void OnConnectionTypeChange(object sender, EventArgs args)
		{
			bool visible = this.CurrentConnectionType == PrivateVaultConnectionType.FILE;

			this.sgConnectionType.Widgets.ForEach(widget => widget.Visible = visible);
		}

		private void OnAlwaysAskMasterKeyToggle(object sender, EventArgs args)
		{
			// The master key entry is disabled while the key is asked for every time.
			this.txtMasterKey.Sensitive = !this.ckbAlwaysAskMasterKey.Active;
		}

		#endregion
	}
}
