/*
 * Manages a modal list of data sources that the user can add, duplicate, edit, delete, import and
 * export before confirming. The rows are filled from clones of DataSourceManager.DataSources, so
 * changes touch only the copies in the list store until a caller reads the DataSources property
 * after an Ok response. Selecting a row sets CurrentDataSource and rebuilds the right pane of the
 * split view, and the edit, duplicate, delete and export handlers act on that selection. The
 * startup combo writes straight into OptionManager.Options, so the constructor remembers the
 * original value and cancel puts it back.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using RegistrationService = Daldevel.RemoteDesktopManager.Kernel.RegistrationService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Utils = Daldevel.Utils;
using ImportExportService = Daldevel.RemoteDesktopManager.Kernel.ImportExportService;
using TwoFactorService = Daldevel.RemoteDesktopManager.Kernel.TwoFactorService;

namespace Client.Windows
{
	public class DataSourceOptionsWindow : BaseModalDialog
	{
		/// <summary>
		/// Column indexes of the startup combo model: 0 holds the localized text and 1 holds the
		/// DataSourceStartUpType value that OnStartUpChanged reads back.
		/// </summary>
		private const int COMBO_COLUMN_NAME = 0;
		private const int COMBO_COLUMN_VALUE = 1;

		/// <summary>
		/// Column indexes of the list rows, following the order AppendValues writes them: 0 is the
		/// large image, 1 the lock icon, 2 the name and 3 the data source object.
		/// </summary>
		private const int TREE_COLUMN_NAME = 2;
		private const int TREE_COLUMN_DATASOURCE = 3;
		#region Gtk 
		#pragma warning disable 649

		[Builder.Object] private readonly Image imgLockUnlock;
		[Builder.Object] private readonly TreeView dataSourceList;
		[Builder.Object] private readonly Paned splitView;
		[Builder.Object] private readonly ComboBox cbOnStartup;

		#pragma warning restore 649
		#endregion

		/// <summary>
		/// Value of ReOpenLastDatasource when the dialog opened, restored on cancel because
		/// OnStartUpChanged changes the live option immediately.
		/// </summary>
		private readonly bool originalReOpenDataSource;
		/// <summary>
		/// Set by the add, delete, duplicate, edit and import paths; OnCancel asks for confirmation
		/// only while it is true.
		/// </summary>
		private bool modified;

		public DataSourceOptionsWindow() : this(BuilderHelper.CreateBuilder("Windows.DataSourceOptionsWindow"))
		{
		}

		DataSourceOptionsWindow(Builder builder) : base(builder.GetObject("DataSourceOptionsWindow").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			var store = dataSourceList.Model as ListStore;
			foreach (BaseConnectionDataSource dataSource in DataSourceManager.DataSources)
			{
				var lockUnlockSmall = string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonUnlockSmall : ImageResources.RibbonLockSmall;
				// Each row stores a clone, so edits made here never reach the manager's objects
				// directly; a non-ListStore model leaves the iterator at TreeIter.Zero.
				var iter = store?.AppendValues(dataSource.ImageLarge.ToPixbuf(), lockUnlockSmall, dataSource.Name, dataSource.Clone()) ?? TreeIter.Zero;

				// A reference comparison against the active data source picks the row to
				// preselect.
				if (dataSource == DataSourceManager.DataSource)
					dataSourceList.Selection.SelectIter(iter);
			}
			originalReOpenDataSource = OptionManager.Options.ReOpenLastDatasource;

			var startupStore = cbOnStartup.Model as ListStore;
			// Adds one row per localized startup type and activates Recover when reopening was
			// enabled, otherwise Default; the return after Recover only skips the second check for
			// that value.
			EnumHelper.EachLocalizedValue((DataSourceStartUpType value, string text) =>
			{
				var iter = startupStore?.AppendValues(text, value) ?? TreeIter.Zero;

				if (value == DataSourceStartUpType.Recover && originalReOpenDataSource)
				{
					cbOnStartup.SetActiveIter(iter);
					return;
				}
				if (value == DataSourceStartUpType.Default && !originalReOpenDataSource)
					cbOnStartup.SetActiveIter(iter);
			}, DataSourceStartUpType.TrueAtStartup);
		}

		public BaseConnectionDataSource CurrentDataSource { get; private set; }

		/// <summary>
		/// Walks the rows from the first with IterNext and returns the column 3 objects in display
		/// order; an empty or non-ListStore model yields an empty array.
		/// </summary>
		public BaseConnectionDataSource[] DataSources
		{
			get
			{
				var dataSources = new List<BaseConnectionDataSource>();
				var store = dataSourceList.Model as ListStore;
				var iter = TreeIter.Zero;

				if (store?.GetIterFirst(out iter) == true)
				{
					do
					{
						dataSources.Add((BaseConnectionDataSource)store.GetValue(iter, TREE_COLUMN_DATASOURCE));
					}
					while (store.IterNext(ref iter));
				}

				return dataSources.ToArray();
			}
		}

		/// <summary>
		/// Shows the edit dialog for a new data source and appends it only when the user confirms
		/// with Ok. Enterprise-only types are rejected outside the Enterprise edition before any
		/// dialog opens. Unlike the constructor and import, the row stores the passed object
		/// itself, since both callers already hand over a fresh copy.
		/// </summary>
		private void AddDataSource(BaseConnectionDataSource dataSource)
		{
			if (!RegistrationManager.IsEnterpriseEdition && dataSource.IsEnterpriseDataSource)
			{
				UIService.ShowFeatureNotSupported(
					String.Format(MsgResources.XDataSourceIsOnlyAvailableInTheYEdition, dataSource.TypeName,
						RegistrationService.EnterpriseLabel));
				return;
			}

			if (dataSource.DefaultSettingsRequired)
			{
				dataSource.SetDefaultSettings();
			}

			// DataSourceWindow edits the object in place, so on Ok it already carries the user's
			// values.
			using (var window = new DataSourceWindow(dataSource))
			{
				var response = (ResponseType)window.Run();
				window.Destroy();

				if (response != ResponseType.Ok)
					return;

				var store = dataSourceList.Model as ListStore;

				if (store == null)
					return;

				var lockUnlockSmall = string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonUnlockSmall : ImageResources.RibbonLockSmall;
				var iter = store.AppendValues(dataSource.ImageLarge.ToPixbuf(), lockUnlockSmall, dataSource.Name, dataSource);
				dataSourceList.Selection.SelectIter(iter);

				modified = true;
			}
		}

		private BaseConnectionDataSource GetSelectedDataSource()
		{
			TreeIter iter;
			ITreeModel model;

			if (dataSourceList.Selection.GetSelected(out model, out iter))
			{
				return (BaseConnectionDataSource)model.GetValue(iter, TREE_COLUMN_DATASOURCE);
			}

			return null;
		}
		#region Events

		private void OnAdd(object sender, EventArgs args)
		{
			var addWindow = new AddDataSourceWindow();
			var response = (ResponseType)addWindow.Run();

			if (response != ResponseType.Accept)
			{
				addWindow.Destroy();
				return;
			}

			// The add window's selection is cloned and given a new Guid, so the added data source
			// shares neither the object nor the ID with that template.
			var dataSource = addWindow.SelectedDataSource.Clone();
			dataSource.ID = Guid.NewGuid();

			addWindow.Destroy();
			AddDataSource(dataSource);
		}

		private void OnCancel(object sender, EventArgs args)
		{
			if (modified && UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouWantToExitAndLooseYourChanges) == System.Windows.Forms.DialogResult.No)
			{
				return;
			}
			modified = false;
			// Restoring the option undoes whatever OnStartUpChanged wrote while the dialog was
			// open.
			OptionManager.Options.ReOpenLastDatasource = originalReOpenDataSource;
			Respond(ResponseType.Cancel);
			Destroy();
		}

		private void OnDelete(object sender, EventArgs args)
		{
			// At least one data source must remain, so deletion is ignored when the list has one
			// row or none.
			if (dataSourceList.Model.IterNChildren() <= 1)
				return;

			if (UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.DoYouReallyWantToDeleteTheDataSourceX, CurrentDataSource.Name)) != System.Windows.Forms.DialogResult.Yes)
				return;

			var store = dataSourceList.Model as ListStore;
			var iter = TreeIter.Zero;

			if (store != null)
			{
				// Every selected row is removed; each path is turned back into an iterator before
				// Remove.
				foreach (TreePath selectedRows in dataSourceList.Selection.GetSelectedRows())
				{
					if (selectedRows != null)
					{
						store.GetIter(out iter, selectedRows);
						store.Remove(ref iter);
					}
				}

				modified = true;
			}
		}

		private void OnDuplicate(object sender, EventArgs args)
		{
			if (CurrentDataSource == null)
				return;

			// Two-factor validation is skipped for Repository sources and for sources without a
			// two-factor type; otherwise a failed validation cancels the duplicate.
			if (CurrentDataSource.DataSourceType != DataSourceType.Repository && CurrentDataSource.TwoFactorInfo != null && CurrentDataSource.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
				!TwoFactorService.ValidateDataSourceMode(CurrentDataSource.TwoFactorInfo, CurrentDataSource))
				return;

			// The copy gets a new ID and a name such as "Office - " followed by the localized copy
			// label. It also loses the default flag and drops the cached credentials and
			// connections of the source.
			var dataSource = CurrentDataSource.Clone();
			dataSource.ID = Guid.NewGuid();
			dataSource.Name += " - " + UIResources.mnuCopy;
			dataSource.IsDefault = false;
			dataSource.ResetCredentialCache();
			dataSource.ResetConnectionCache();

			AddDataSource(dataSource);
		}

		private void OnEdit(object sender, EventArgs args)
		{
			if (CurrentDataSource.DataSourceType != DataSourceType.Repository && CurrentDataSource.TwoFactorInfo != null && CurrentDataSource.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
				!TwoFactorService.ValidateDataSourceMode(CurrentDataSource.TwoFactorInfo, CurrentDataSource))
				return;

			TreeIter iter;
			ITreeModel model;

			if (!dataSourceList.Selection.GetSelected(out model, out iter))
				return;

			using (var window = new DataSourceWindow(CurrentDataSource))
			{
				// The snapshot is taken before Run because the dialog edits CurrentDataSource in
				// place; on any response other than Ok the snapshot replaces both the row object
				// and CurrentDataSource, which discards the edits.
				var originalDataSource = CurrentDataSource.Clone();
				var response = (ResponseType)window.Run();

				if (response != ResponseType.Ok)
				{
					model.SetValue(iter, TREE_COLUMN_DATASOURCE, originalDataSource);
					CurrentDataSource = originalDataSource;
					window.Destroy();
					return;
				}
				window.Destroy();
			}

			// After Ok the name column is refreshed from the edited object, because the list
			// displays column 2 and not the object.
			CurrentDataSource.ResetCredentialCache();
			model.SetValue(iter, TREE_COLUMN_NAME, CurrentDataSource.Name);

			// Update tree value

			model.SetValue(iter, TREE_COLUMN_DATASOURCE, CurrentDataSource);

			// Needs to re-assign Image
			OnSelectionChanged(this, EventArgs.Empty);

			modified = true;
		}

		private void OnExport(object sender, EventArgs args)
		{
			var dataSource = GetSelectedDataSource();
			if (dataSource == null)
				return;
			if (dataSource.DataSourceType != DataSourceType.Repository && dataSource.TwoFactorInfo != null && dataSource.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
				!TwoFactorService.ValidateDataSourceMode(dataSource.TwoFactorInfo, dataSource))
				return;

			// Falls back to "Datasource" when the name is empty, so a source named Office suggests
			// Office.rdd and an unnamed one suggests Datasource.rdd.
			var defaultFileName = Daldevel.Utils.StringUtils.ToNotNullOrEmpty(dataSource.Name, "Datasource") + ".rdd";
			UIManager.ShowSavePanel(FilterConsts.RDD_FILTER, defaultFileName, filePath =>
			{
				if (string.IsNullOrEmpty(filePath))
					return;

				// Exports a clone taken when the path is chosen, not the row's object.
				ImportExportService.ExportDataSource(filePath, dataSource.Clone());
			});
		}

		private void OnImport(object sender, EventArgs args)
		{
			UIManager.ShowOpenPanel(FilterConsts.RDD_FILTER, false, fileNames =>
			{
				// Only the first chosen file is imported; an empty choice, an empty path or an
				// import that yields nothing leaves the list unchanged.
				if (Utils.ArrayUtils.IsNullOrEmpty(fileNames))
					return;

				var filePath = fileNames[0];

				if (string.IsNullOrEmpty(filePath))
					return;

				var dataSources = ImportExportManager.ImportDataSource(filePath);

				if (Utils.ArrayUtils.IsNullOrEmpty(dataSources))
					return;

				var store = dataSourceList.Model as ListStore;

				// Each imported source gets a new ID and loses the default flag. The row keeps a
				// clone, and the last one appended ends up selected.
				foreach (var dataSource in dataSources)
				{
					dataSource.ID = Guid.NewGuid();
					dataSource.IsDefault = false;
					var lockUnlockSmall = string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonUnlockSmall : ImageResources.RibbonLockSmall;
					var iter = store?.AppendValues(dataSource.ImageLarge.ToPixbuf(), lockUnlockSmall, dataSource.Name, dataSource.Clone()) ?? TreeIter.Zero;

					dataSourceList.Selection.SelectIter(iter);
				}

				modified = true;
			}, null);
		}

		private void OnLockUnlock(object sender, EventArgs args)
		{
		}

		private void OnOK(object sender, EventArgs args)
		{
			// Hides rather than destroys, which leaves the list store in place so the caller can
			// read DataSources after the Ok response.
			Respond(ResponseType.Ok);
			Hide();
		}

		/// <summary>
		/// Tracks the selected row in CurrentDataSource and swaps the right pane for a view built
		/// for it. A cleared selection leaves both unchanged, and a null view leaves the pane empty
		/// without updating the lock image.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs args)
		{
			var dataSource = GetSelectedDataSource();

			if (dataSource == null)
				return;

			CurrentDataSource = dataSource;
			var child = DataSourceConnectionFactory.CreateView(dataSource, true);

			if (splitView.Child2 != null)
				splitView.Remove(splitView.Child2);

			if (child == null)
				return;

			splitView.Add2(child);
			imgLockUnlock.Pixbuf = string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonLockSmall : ImageResources.RibbonUnlockSmall;
		}

		private void OnStartUpChanged(object sender, EventArgs args)
		{
			TreeIter iter;

			if (!cbOnStartup.GetActiveIter(out iter))
				return;

			var value = (DataSourceStartUpType)((ListStore)cbOnStartup.Model).GetValue(iter, COMBO_COLUMN_VALUE);

			// Any startup choice other than Recover turns reopening off, and the value is written
			// directly into the live options.
			OptionManager.Options.ReOpenLastDatasource = value == DataSourceStartUpType.Recover;
		}
		#endregion
	}
}
