/*
 * Modal dialog that lists the given alternate host names in a single-column store and reports the
 * selected one through SelectedItem. Selecting a row enables OK, and activating a row clicks OK
 * when it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Windows;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectAlternateHostWindow : BaseModalDialog
	{
		private const int MODEL_COLUMN_NAME = 0;

		[Builder.Object] private readonly TreeView treeAlternateHosts;
		[Builder.Object] private readonly TreeStore storeAlternateHosts;
		[Builder.Object] private readonly Button butOk;

		#region Constructors

		public SelectAlternateHostWindow(string[] alternateHosts) : this(alternateHosts, BuilderHelper.CreateBuilder("Windows.Select.SelectAlternateHostWindow"))
		{
		}

		private SelectAlternateHostWindow(string[] alternateHosts, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			RefreshTree(alternateHosts.ToList());
		}

		#endregion

		#region Properties

		public string SelectedItem
		{
			get
			{
				ITreeModel model;
				TreeIter iter;

				// Returns null when no row is selected, which keeps OK disabled in
				// OnSelectionChange.
				return !treeAlternateHosts.Selection.GetSelected(out model, out iter) ? null : model.GetValue(iter, 0) as string;
			}
		}

		#endregion

		#region Methods

		private void RefreshTree(List<string> listHosts)
		{
			// The store is cleared first, so a null or empty list leaves an empty tree.
			storeAlternateHosts.Clear();

			if (listHosts == null  || listHosts.IsEmpty())
				return;

			foreach (string alternateHost in listHosts)
			{
				storeAlternateHosts.AppendValues(alternateHost);
			}
			
		}

		#endregion

		#region Events

		private void OnSelectionChange(object sender, EventArgs args)
		{
			butOk.Sensitive = SelectedItem != null;
		}

		private void OnSelect(object sender, RowActivatedArgs args)
		{
			// Activation goes through the OK button only when a row is selected, so it acts the
			// same as pressing OK.
			if (butOk.Sensitive)
				butOk.Click();
		}

		#endregion
	}
}
