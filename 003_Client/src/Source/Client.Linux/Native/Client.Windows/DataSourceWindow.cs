/*
 * Hosts the view that DataSourceConnectionFactory builds for one data source inside a modal
 * dialog, and shows the source's ID. The view works on the passed object. Both buttons hide the
 * dialog and leave destroying it to the caller.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
	public class DataSourceWindow : BaseModalDialog
	{
		#region Gtk
		#pragma warning disable 649

		[Builder.Object] private readonly Box boxRoot;
		[Builder.Object] private readonly Label lblID;

		#pragma warning restore 649
		#endregion


		private BaseConnectionDataSource dataSource;
		private readonly BaseDataSourceView view;

		public DataSourceWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Windows.DataSourceWindow"))
		{
		}

		DataSourceWindow(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetObject("DataSourceWindow").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.dataSource = dataSource;
			view = DataSourceConnectionFactory.CreateView(this.dataSource, false);
			lblID.Text = this.dataSource.ID.ToString();

			boxRoot.Add(view);
		}
		#region Events

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private void OnSave(object sender, EventArgs args)
		{
			// A failed Save keeps the dialog open with no response, so the user can correct the
			// values.
			if (!view.Save())
				return;

			Respond(ResponseType.Ok);
			Hide();
		}
		#endregion
	}
}
